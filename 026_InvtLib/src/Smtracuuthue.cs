// Stand-in for the Smtracuuthue tax-reduction lookup (goods classified as reduced / not reduced VAT
// under Decree 44/2023), written for this project because neither that library nor the goods lists
// it classifies against are in the source. Only what FrmGiamthue calls; the lookup itself stops here.
using System;
using System.Data;

namespace Smtracuuthue
{
    public class ResultSet
    {
        // 1: the goods get the VAT reduction, 0: they do not.
        public int Predict { get; set; }
    }

    public class Classifier
    {
        private const string Missing = "The Smtracuuthue tax-reduction classifier and its goods lists are not part of the source.";

        public static Classifier Create()
        {
            throw new NotSupportedException(Missing);
        }

        public ResultSet Predict(string text)
        {
            throw new NotSupportedException(Missing);
        }

        public DataTable ToTable(ResultSet result)
        {
            throw new NotSupportedException(Missing);
        }
    }
}
