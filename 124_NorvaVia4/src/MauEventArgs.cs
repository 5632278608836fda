/*
 * Event data pairing a DataRowView with a string naming a template code to copy.
 */
using System;
using System.Data;

namespace NorvaVia4
{
    public class MauEventArgs : EventArgs
    {
        public DataRowView Data { get; set; }
        public string Ma_mau_copy { get; set; }

        public MauEventArgs(DataRowView r, string ma_mau_copy)
        {
            this.Data = r;
            Ma_mau_copy = ma_mau_copy;
        }
    }
}
