/*
 * Builds and maintains a window's language XML file in the Lang folder beside the assembly.
 * CreateOrUpdateData loads or creates the file and records the window title. It then walks the
 * window's visual tree and adds a row for each translatable caption, keyed by a dotted path of
 * control names. Every id touched in a scan is collected in ListId, and rows not touched are
 * removed before the file is rewritten, so the file follows the window's current controls while
 * existing translations stay. GetData reads such a file back as Tranlang records for
 * LanguageProvider.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace Britevex.Languages {
    public class LanguageEditor : ILanguageEditor {
        /// <summary>
        /// Reset at the start of each CreateOrUpdateData call. While it is null, UpdateData records
        /// nothing and RemoveNotExist removes nothing.
        /// </summary>
        List<string> ListId = null;

        /// <summary>
        /// Does nothing in this class; subclasses override it to show an editing UI, with
        /// CreateOrUpdateData available to them as a protected helper.
        /// LanguageProvider.EditLanguage reloads the file after this returns.
        /// </summary>
        public virtual void ShowEditor(Window winForm, string winId) {
        }

        /// <summary>
        /// Returns false only for an empty winId; otherwise it writes AppPath\Lang\{winId}.xml and
        /// returns true. Example: winId "frmMain" gives frmMain.xml, with rows keyed by ids such as
        /// "frmMain.Title" and "frmMain.grpInfo.txtName".
        /// </summary>
        protected bool CreateOrUpdateData(Window winForm, string winId) {
            if (winId == "")
                return false;
            DataSet dsUpdate = new DataSet("Form");
            string dir = IO.AppPath + "\\Lang\\";
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);
            string path = dir + winId + ".xml"; // Full name
            // A missing file gets an empty table named Object with the id, caption, vcaption and
            // ecaption string columns that GetData and LanguageProvider read.
            if (!System.IO.File.Exists(path)) {
                dsUpdate.Tables.Add(new DataTable("Object"));
                dsUpdate.Tables[0].Columns.Add("id", typeof(string));
                dsUpdate.Tables[0].Columns.Add("caption", typeof(string));
                dsUpdate.Tables[0].Columns.Add("vcaption", typeof(string));
                dsUpdate.Tables[0].Columns.Add("ecaption", typeof(string));
            }
            else
                dsUpdate.ReadXml(path);

            // ReadXml can leave no table when the file holds no rows, so the same schema is built
            // here too.
            if (dsUpdate.Tables.Count == 0) {
                dsUpdate.Tables.Add(new DataTable("Object"));
                dsUpdate.Tables[0].Columns.Add("id", typeof(string));
                dsUpdate.Tables[0].Columns.Add("caption", typeof(string));
                dsUpdate.Tables[0].Columns.Add("vcaption", typeof(string));
                dsUpdate.Tables[0].Columns.Add("ecaption", typeof(string));
            }

            // An empty table is seeded with a row keyed by winId that holds the window title, and
            // the file is written at once.
            if (dsUpdate.Tables[0].Rows.Count == 0) {
                dsUpdate.Tables[0].Rows.Add(new string[] { winId, winForm.Title, "", "" });
                dsUpdate.WriteXml(path);
            }

            // The table has at least one row by this point, so a fresh list is always created and
            // the removal pass below always runs.
            ListId = null;
            if (dsUpdate.Tables[0].Rows.Count > 0)
                ListId = new List<string>();
            // The title is registered first under winId.Title, the id that
            // LanguageProvider.ChangeLanguage looks up for a Window.
            UpdateData(dsUpdate, winId + ".Title", winForm.Title.ToString());
            ScanChildrenData(winForm, dsUpdate, winId);
            // Runs after the scan so that ListId holds every id found; rows for controls no longer
            // present are dropped, and the rest keep their translations.
            RemoveNotExist(dsUpdate);
            dsUpdate.WriteXml(path);
            return true;
        }

        /// <summary>
        /// Deletes each row whose id was not recorded in ListId during the current scan.
        /// </summary>
        void RemoveNotExist(DataSet ds) {
            if (ListId == null)
                return;
            for (int i = 0 ; i < ds.Tables[0].Rows.Count ; i ++) {
                if (ListId.Any(x => x == ds.Tables[0].Rows[i]["id"].ToString()) == false) {
                    ds.Tables[0].Rows.RemoveAt(i);
                    // Stepping i back after RemoveAt keeps the row that slid into position i from
                    // being skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// UpdateChildrenData records the node's caption and returns false when it has handled the
        /// node and any nested content itself. Only unrecognised containers have their visual
        /// children walked, and they pass on the same parentName. Example: a Grid directly under
        /// the window keeps "frmMain" as the prefix for its children.
        /// </summary>
        void ScanChildrenData(Visual obj, DataSet dsUpdate, string parentName) {
            if (IsNotTranslateObject(obj)) return;
            if (!UpdateChildrenData(obj, dsUpdate, parentName)) return;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++) {
                Visual childVisual =
                   (Visual)System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (IsNotTranslateObject(childVisual)) {
                    continue;
                }
                ScanChildrenData(childVisual, dsUpdate, parentName);
            }
        }

        /// <summary>
        /// Returns true only for controls it does not recognise, which tells ScanChildrenData to
        /// descend; every recognised type returns false, even when it records nothing. Ids take the
        /// form parentName.Name, and containers pass a longer prefix to their content.
        /// </summary>
        bool UpdateChildrenData(Visual child, DataSet dsUpdate, string parentName) {
            // String content is stored under parent.Name. Visual content is scanned with the
            // button's own name as the parent, so its ids start with that name rather than winId.
            // Other content is skipped.
            if (child is System.Windows.Controls.Button) {
                System.Windows.Controls.Button obj = child as System.Windows.Controls.Button;
                if (obj.Content == null) return false;
                if (obj.Content.GetType().Equals(typeof(string))) {
                    UpdateData(dsUpdate, parentName + "." + obj.Name, obj.Content.ToString());
                    return false;
                }
                else {
                    if (obj.Content is Visual)
                        ScanChildrenData((Visual)obj.Content, dsUpdate, obj.Name);
                    return false;
                }
            }
            else if (child is System.Windows.Controls.TextBlock) {
                System.Windows.Controls.TextBlock obj = child as System.Windows.Controls.TextBlock;
                // A TextBlock's Text is recorded whether or not the control is named.
                UpdateData(dsUpdate, parentName + "." + obj.Name, obj.Text.ToString());
                return false;
            }
            else if (child is System.Windows.Controls.Label) {
                System.Windows.Controls.Label obj = child as System.Windows.Controls.Label;
                if (obj.Content == null || !obj.Content.GetType().Equals(typeof(string)))
                    return false;
                UpdateData(dsUpdate, parentName + "." + obj.Name, obj.Content.ToString());
                return false;
            }
            else if (child is System.Windows.Controls.CheckBox) {
                // CheckBox and RadioButton derive from ToggleButton, not Button, so they need
                // their own branches; only string content is recorded, and any other content is
                // not scanned.
                System.Windows.Controls.CheckBox obj = child as System.Windows.Controls.CheckBox;
                if (obj.Content == null || !obj.Content.GetType().Equals(typeof(string)))
                    return false;
                UpdateData(dsUpdate, parentName + "." + obj.Name, obj.Content.ToString());
                return false;
            }
            else if (child is System.Windows.Controls.RadioButton) {
                System.Windows.Controls.RadioButton obj = child as System.Windows.Controls.RadioButton;
                if (obj.Content == null || !obj.Content.GetType().Equals(typeof(string)))
                    return false;

                UpdateData(dsUpdate, parentName + "." + obj.Name, obj.Content.ToString());
                return false;
            }
            else if (child is Infragistics.Windows.DataPresenter.XamDataGrid) {
                Infragistics.Windows.DataPresenter.XamDataGrid grd = child as Infragistics.Windows.DataPresenter.XamDataGrid;
                // An unnamed grid, or one with no field layouts, is skipped. Each field with a
                // name and a string label gets the id parentName.gridName.fieldName; fields tagged
                // "NT" are left out.
                if (grd.Name == "" || grd.FieldLayouts.Count == 0) return false;

                FieldLayoutCollection fieldLayouts = grd.FieldLayouts;
                for (int i = 0; i < fieldLayouts.Count; i++) {
                    for (int j = 0; j < fieldLayouts[i].Fields.Count; j++) {
                        Field fd = fieldLayouts[i].Fields[j];
                        if (fd.Name == "" || fd.Label == null ||
                            (fd.Tag != null && fd.Tag.ToString().Equals("NT")) ||
                            !(fd.Label is string)) continue;
                        UpdateData(dsUpdate, parentName + "." + grd.Name + "." + fd.Name, (string)fd.Label);
                    }
                }
                return false;
            }
            else if (child is System.Windows.Controls.TabControl) {
                System.Windows.Controls.TabControl tbs = child as System.Windows.Controls.TabControl;
                // An unnamed TabControl is skipped along with all its tabs. Each named TabItem
                // records a string Header under parentName.tabControl.tabItem.Header, and its
                // visual content is scanned with parentName.tabControl.tabItem as the prefix.
                if (tbs.Name == "" || tbs.Items.Count == 0) return false;
                for (int i = 0; i < tbs.Items.Count; i++) {
                    // Any item that is not a TabItem gives null here and is skipped.
                    System.Windows.Controls.TabItem tb = tbs.Items[i] as System.Windows.Controls.TabItem;
                    if (tb == null || tb.Name == "" || tb.Header == null) continue;
                    string tbName = parentName + "." + tbs.Name + "." + tb.Name;
                    if (tb.Header is string) UpdateData(dsUpdate, tbName + ".Header", (string)tb.Header);
                    if (tb.Content is Visual)
                        ScanChildrenData((Visual)tb.Content, dsUpdate, tbName);
                }
                return false;
            }
            else if (child is System.Windows.Controls.GroupBox) {
                System.Windows.Controls.GroupBox grp = child as System.Windows.Controls.GroupBox;
                // An unnamed GroupBox is skipped together with its content. The header is stored
                // through ToString under parentName.groupName.Header, and the content is scanned
                // with parentName.groupName as the prefix.
                if (grp.Name == "") return false;
                string grpName = parentName + "." + grp.Name;
                if (grp.Header is string || grp.Header != null)
                    UpdateData(dsUpdate, grpName + ".Header", grp.Header.ToString());
                if (grp.Content is Visual)
                    ScanChildrenData((Visual)grp.Content, dsUpdate, grpName);
                return false;
            }
            else if (child is System.Windows.Controls.ToolBar) {
                System.Windows.Controls.ToolBar toolBar = child as System.Windows.Controls.ToolBar;
                // Only Button items are scanned, with parentName.toolBarName as the prefix, so
                // each is stored as parentName.toolBarName.buttonName.
                if (toolBar.Name == "") return false;
                string tBarName = parentName + "." + toolBar.Name;
                foreach (var item in toolBar.Items) {
                    if (item is System.Windows.Controls.Button)
                        ScanChildrenData((Visual)item, dsUpdate, tBarName);
                }
                return false;
            }
            // Any other visual, such as panels, borders or the Window itself, lets the caller walk
            // its visual children with the same parentName.
            return true;
        }

        /// <summary>
        /// Virtual so that subclasses can exclude more controls; the default rule lives in
        /// LanguageLib.
        /// </summary>
        protected virtual bool IsNotTranslateObject(Visual obj) {
            return LanguageLib.IsNotTranslateObject(obj);
        }

        /// <summary>
        /// Null or empty ids are ignored. Every other id is recorded in ListId so that its row
        /// survives RemoveNotExist, but a row is added only when no stored id, after trimming,
        /// equals it. Existing rows keep their captions and translations, and a new row holds
        /// sValue as its caption with empty vcaption and ecaption.
        /// </summary>
        protected void UpdateData(DataSet dsUpdate, string Id, string sValue) {
            if (Id == null || Id == "") return;
            if (ListId != null)
                ListId.Add(Id);
            if (!dsUpdate.Tables[0].AsEnumerable().Any(x => x.Field<string>("id").Trim() == Id))
                dsUpdate.Tables[0].Rows.Add(new string[] { Id, sValue, "", "" });
        }

        /// <summary>
        /// Retrieves a data from the XML and returns data to List<Tranlang>.
        /// </summary>
        /// <param name="fileName">
        /// A file name that is used to retrieve the XML file. File name should not include XML ext.
        /// Example "frmMain" for "frmMain.xml".
        /// </param>
        /// <returns></returns>
        public static List<Tranlang> GetData(string fileName) {
            // Reads AppPath\Lang\{fileName}.xml; a missing file yields an empty list, which
            // LanguageProvider treats as no data. fileName must not be null, since it is trimmed.
            string dir = IO.AppPath + "\\Lang\\";

            string path = dir + fileName.Trim() + ".xml";
            if (!System.IO.File.Exists(path))
                return new List<Tranlang>();
            DataSet ds = new DataSet();
            ds.ReadXml(path);

            var query =
                from DataRow el in ds.Tables[0].AsEnumerable()
                select new Tranlang
                {
                    // form_id keeps fileName exactly as passed, while the path uses the trimmed
                    // name. A value absent from the XML becomes null through Field<string>.
                    form_id = fileName,
                    object_id = el.Field<string>("id"),
                    caption = el.Field<string>("caption"),
                    vcaption = el.Field<string>("vcaption"),
                    ecaption = el.Field<string>("ecaption")
                };

            return query.ToList();
        }
    }
}
