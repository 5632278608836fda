/*
 * Event data carrying the two grids, their relation key and a save dialog to handlers of an Excel
 * export event.
 */
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using System;

namespace LorlaNor.SM.FormBrowse2 {
    public class CusExcelEventArgs : EventArgs {
        public XamDataGrid Browse1 = null;
        public XamDataGrid Browse2 = null;
        public string RelationKey = string.Empty;
        public SaveFileDialog FileDlg = null;

        public CusExcelEventArgs(XamDataGrid browse1, XamDataGrid browse2, string sRelationKey, SaveFileDialog fileDlg) {
            this.Browse1 = browse1;
            this.Browse2 = browse2;
            this.RelationKey = sRelationKey;
            this.FileDlg = fileDlg;
        }

        /// <summary>
        /// Private, so callers must supply all four values through the public constructor.
        /// </summary>
        private CusExcelEventArgs() {

        }
    }
}
