// Stand-in for Smtracuuthue, the client of the tax-reduction lookup service (goods classified as
// reduced / not reduced VAT under Decree 44/2023), written for this project because neither the
// client nor the goods lists it classifies against are in the source. Only what InvtLib's
// FrmGiamthue calls. No service is reached here: a lookup answers as a failed call, with no
// prediction (null) and a table with no goods.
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
        public static Classifier Create()
        {
            return new Classifier();
        }

        /// <summary>The service cannot be asked here, so there is no prediction for the text.</summary>
        public ResultSet Predict(string text)
        {
            return null;
        }

        /// <summary>The goods found for a result: none for a failed lookup.</summary>
        public DataTable ToTable(ResultSet result)
        {
            return new DataTable("goods");
        }
    }
}
