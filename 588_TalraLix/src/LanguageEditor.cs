/*
 * Builds and maintains a per-window translation file in a Lang folder beside the assembly, with
 * one row per captioned control holding id, caption and two translation columns. A subclass
 * overrides ShowEditor and calls CreateOrUpdateData. That method loads or creates the file and
 * walks the window through ScanChildrenData and UpdateChildrenData, adding rows only for new ids.
 * It then prunes the rows whose ids were not met in the walk and saves the file. ListId is reset
 * on each CreateOrUpdateData call and filled by UpdateData, so pruning reflects the current walk
 * only. GetData reads the same file back for LanguageProvider.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Data;
using System.IO;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using System.Linq;

namespace TalraLix
{
    public class LanguageEditor : ILanguageEditor
    {
        #region Implements ILanguageEditor
        /// <summary>
        /// Does nothing here; subclasses supply the editing window. LanguageProvider.EditLanguage
        /// calls this before it reloads the file.
        /// </summary>
        public virtual void ShowEditor(Window winForm, string winId)
        {
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Returns false for an empty winId without touching the disk; otherwise the file is
        /// Lang\&lt;winId&gt;.xml, e.g. winId "frmOrder" gives Lang\frmOrder.xml.
        /// </summary>
        protected bool CreateOrUpdateData(Window winForm, string winId)
        {
            if (winId == "") return false;

            DataSet ds = new DataSet("Form");

            string sPath = IO.AppPath + @"\Lang\";
            if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
            string sXmlFileName = sPath + winId + ".xml";
            // The four string columns are the names that LanguageProvider and GetData read.
            if (!File.Exists(sXmlFileName))
            {
                ds.Tables.Add(new DataTable("Object"));
                ds.Tables[0].Columns.Add("id", typeof(string));
                ds.Tables[0].Columns.Add("caption", typeof(string));
                ds.Tables[0].Columns.Add("vcaption", typeof(string));
                ds.Tables[0].Columns.Add("ecaption", typeof(string));
            }
            else
            {
                ds.ReadXml(sXmlFileName);
            }

            // When reading produced no table, the same schema is built so that Tables[0] exists
            // for the steps below.
            if (ds.Tables.Count == 0)
            {
                ds.Tables.Add(new DataTable("Object"));
                ds.Tables[0].Columns.Add("id", typeof(string));
                ds.Tables[0].Columns.Add("caption", typeof(string));
                ds.Tables[0].Columns.Add("vcaption", typeof(string));
                ds.Tables[0].Columns.Add("ecaption", typeof(string));
            }

            // An empty table is seeded with a row holding winId and the window title, and it is
            // written out at once.
            if (ds.Tables[0].Rows.Count == 0)
            {
                ds.Tables[0].Rows.Add(new object[] { winId, winForm.Title, "", "" });
                ds.WriteXml(sXmlFileName);
            }

            // After the seeding above the table has at least one row, so each call starts a fresh
            // list that collects every id met in this walk.
            ListId = null;
            if (ds.Tables[0].Rows.Count > 0)
            {
                ListId = new List<string>();
            }

            // The title uses the fixed id <winId>.Title, which is the id
            // LanguageProvider.ChangeLanguage looks up; child ids are rooted at winId, e.g.
            // frmOrder.btnOk.
            UpdateData(ds, winId + ".Title", winForm.Title.ToString());
            ScanChildrenData(winForm, ds, winId);
            RemoveNotExist(ds);
            // Saving after pruning drops the rows of controls no longer found, while the
            // translations of the remaining ids are kept.
            ds.WriteXml(sXmlFileName);
            return true;
        }
        #endregion

        #region Private methods
        private List<string> ListId = null;
        /// <summary>
        /// A null list means no walk took place, so nothing is removed.
        /// </summary>
        private void RemoveNotExist(DataSet ds)
        {
            if (ListId == null) return;
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (!ListId.Any(x => x == ds.Tables[0].Rows[i]["id"].ToString()))
                {
                    ds.Tables[0].Rows.RemoveAt(i);
                    // Removing a row shifts the next row into index i, so i is stepped back to
                    // test that row too.
                    i--;
                }
            }
        }
        /// <summary>
        /// Known control types are recorded by UpdateChildrenData. Only unhandled types are
        /// descended into, and parentName is kept unchanged so that plain layout panels add no
        /// level to the ids.
        /// </summary>
        private void ScanChildrenData(Visual obj, DataSet dsUpdate, string parentName)
        {
            if (IsNotTranslateObject(obj))
            {
                return;
            }
            if (!UpdateChildrenData(obj, dsUpdate, parentName))
            {
                return;
            }


            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                System.Windows.Media.Visual visual = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (IsNotTranslateObject(visual))
                {
                    continue;
                }
                ScanChildrenData(visual, dsUpdate, parentName);
            }
        }
        /// <summary>
        /// Returns false when the control was handled here, which stops ScanChildrenData from
        /// walking into its template. True marks an unrecognised type whose children should be
        /// scanned. Each id is parentName + "." + the control name.
        /// </summary>
        private bool UpdateChildrenData(Visual child, DataSet dsUpdate, string parentName)
        {
            if (child is System.Windows.Controls.Button)
            {
                var childButton = (child as System.Windows.Controls.Button);
                if (childButton.Content == null) return false;
                if (childButton.Content.GetType().Equals(typeof(string)))
                {
                    UpdateData(dsUpdate, parentName + "." + childButton.Name, childButton.Content.ToString());
                    return false;
                }
                // Visual content is scanned with the button's own Name as parent, so a TextBlock
                // txtCap inside button btnSave gets the id btnSave.txtCap, without the window
                // prefix.
                if (childButton.Content is Visual) ScanChildrenData((Visual)childButton.Content, dsUpdate, childButton.Name);
                return false;

            }

            if (child is System.Windows.Controls.TextBlock)
            {
                var childTextBlock = (child as System.Windows.Controls.TextBlock);
                UpdateData(dsUpdate, parentName + "." + childTextBlock.Name, childTextBlock.Text.ToString());
                return false;

            }
            if (child is System.Windows.Controls.Label)
            {
                var childLabel = (child as System.Windows.Controls.Label);
                if (childLabel.Content == null || !childLabel.Content.GetType().Equals(typeof(string))) return false;
                UpdateData(dsUpdate, parentName + "." + childLabel.Name, childLabel.Content.ToString());
                return false;

            }
            // CheckBox and RadioButton derive from ToggleButton rather than Button, so the Button
            // branch above does not catch them; only string content is recorded.
            if (child is System.Windows.Controls.CheckBox)
            {
                var childCheckBox = (child as System.Windows.Controls.CheckBox);
                if (childCheckBox.Content == null || !childCheckBox.Content.GetType().Equals(typeof(string))) return false;
                UpdateData(dsUpdate, parentName + "." + childCheckBox.Name, childCheckBox.Content.ToString());

                return false;
            }
            if (child is System.Windows.Controls.RadioButton)
            {
                var childCheckBox = (child as System.Windows.Controls.RadioButton);
                if (childCheckBox.Content == null || !childCheckBox.Content.GetType().Equals(typeof(string))) return false;
                UpdateData(dsUpdate, parentName + "." + childCheckBox.Name, childCheckBox.Content.ToString());
                return false;
            }

            // Each string field label becomes a row with id parent.grid.field. Unnamed fields and
            // fields tagged "NT" are left out. A field name repeated across layouts yields one id,
            // and UpdateData keeps the first caption.
            if (child is XamDataGrid)
            {
                var datagrid = (child as XamDataGrid);
                if (datagrid.Name == "" || datagrid.FieldLayouts.Count == 0) return false;

                FieldLayoutCollection FieldLayouts = datagrid.FieldLayouts;
                for (int iLopLayout = 0; iLopLayout < FieldLayouts.Count; iLopLayout++)
                {
                    for (int iLopField = 0; iLopField < FieldLayouts[iLopLayout].Fields.Count; iLopField++)
                    {
                        Field field = FieldLayouts[iLopLayout].Fields[iLopField];
                        if (field.Name == "" || field.Label == null || (field.Tag != null && field.Tag.ToString().Equals("NT"))) continue;
                        if (!(field.Label is string)) continue;
                        UpdateData(dsUpdate, parentName + "." + datagrid.Name + "." + field.Name, field.Label as string);
                    }

                }

                return false;

            }
            // Only TabItems with a name and a header are used. The header id ends in .Header, e.g.
            // frmOrder.tabMain.tabGeneral.Header, and the tab content is scanned under
            // parent.tabcontrol.tab.
            if (child is System.Windows.Controls.TabControl)
            {
                var tabcontrol = (child as System.Windows.Controls.TabControl);
                if (tabcontrol.Name == "" || tabcontrol.Items.Count == 0) return false;
                for (int iTab = 0; iTab < tabcontrol.Items.Count; iTab++)
                {
                    var firstTab = tabcontrol.Items[iTab] as System.Windows.Controls.TabItem;
                    if (firstTab == null || firstTab.Name == "" || firstTab.Header == null) continue;
                    string sRootName = parentName + "." + tabcontrol.Name + "." + firstTab.Name;
                    if (firstTab.Header is string) UpdateData(dsUpdate, sRootName + ".Header", firstTab.Header as string);
                    if (firstTab.Content is Visual) ScanChildrenData((Visual)firstTab.Content, dsUpdate, sRootName);
                }

                return false;
            }

            if (child is System.Windows.Controls.GroupBox)
            {
                var groupBox = child as System.Windows.Controls.GroupBox;
                if (groupBox.Name == "") return false;

                string sRootName = parentName + "." + groupBox.Name;
                // The condition holds for any non-null header, which is recorded through ToString.
                if (groupBox.Header is string || groupBox.Header != null) UpdateData(dsUpdate, sRootName + ".Header", groupBox.Header.ToString());
                if (groupBox.Content is Visual) ScanChildrenData((Visual)groupBox.Content, dsUpdate, sRootName);

                return false;
            }

            // Only Button items are scanned, using the toolbar path as their parent; other items
            // are ignored.
            if (child is System.Windows.Controls.ToolBar)
            {
                var childToolBar = child as System.Windows.Controls.ToolBar;
                if (childToolBar.Name == "") return false;
                string sRootName = parentName + "." + childToolBar.Name;
                foreach (var item in childToolBar.Items)
                {

                    if (item is System.Windows.Controls.Button)
                    {
                        ScanChildrenData((Visual)item, dsUpdate, sRootName);
                    }
                }

                return false;


            }
            return true;
        }

        /// <summary>
        /// overriteable virtual method allow user scan children can be translate or not indepedently.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual bool IsNotTranslateObject(Visual obj)
        {
            return LanguageLib.IsNotTranslateObject(obj);
        }

        /// <summary>
        /// Ignores null or empty ids. Every id is added to ListId, repeats included, so that it
        /// survives pruning. An existing row with that id, compared after trimming, is left as it
        /// is so its translations are kept. Otherwise a row with the caption and empty translations
        /// is added, e.g. (frmOrder.btnOk, "OK", "", "").
        /// </summary>
        protected void UpdateData(DataSet dsUpdate, string Id, string sValue)
        {
            if (Id == null || Id == "") return;
            if (ListId != null)
            {
                ListId.Add(Id);
            }

            if (dsUpdate.Tables[0].AsEnumerable().Any(x => x.Field<string>("id").Trim() == Id)) return;
            dsUpdate.Tables[0].Rows.Add(new object[] { Id, sValue, "", "" });


        }
        #endregion

        /// <summary>
        /// Maps each row of the first table to a Tranlang, with form_id set to fileName exactly as
        /// passed. A missing file gives an empty list, which LanguageProvider treats as having no
        /// translations.
        /// </summary>
        public static List<Tranlang> GetData(string fileName)
        {



            string path = IO.AppPath + @"\Lang\";
            string fullFileName = path + fileName.Trim() + ".xml";
            if (!File.Exists(fullFileName)) return new List<Tranlang>();

            DataSet ds = new DataSet();
            ds.ReadXml(fullFileName);

            return ds.Tables[0].AsEnumerable().Select(el => new Tranlang() { form_id = fileName, object_id = el.Field<string>("id"), caption = el.Field<string>("caption"), vcaption = el.Field<string>("vcaption"), ecaption = el.Field<string>("ecaption") }).ToList();


        }
    }

}
