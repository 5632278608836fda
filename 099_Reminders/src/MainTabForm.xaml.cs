/*
 * Edits one group of settings rows in a tabbed dialog, chosen by StartUp.Loai: Canhbao rows in CB
 * mode, Nhacviec rows in NV mode. Init loads the rows through StartUp.Load and hides the tabs of
 * the other mode. It copies each row's flag and numbers into controls picked by the row's name,
 * and keeps each object in m_cbnvList. On OK, the matching save method copies the controls back
 * into those same objects, and StartUp.Save writes the whole list before the dialog closes. Load
 * and save must run in the same mode, because the list holds only one object kind.
 */
using System.Collections.Generic;
using System.Windows;
using System.Data;
using JalroTra;
using SmcbnvLib;
using LorlaNor;
using SmReport4;

namespace Reminders
{
    public partial class MainTabForm : FormFilter
    {
        #region public MainTabForm()

        public MainTabForm()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// This list is shared by both load methods, both save methods and StartUp.Save. Field
        /// initializers run before the constructor body, so the list already exists when Init fills
        /// it. It holds one object per loaded row, including rows whose name matches no case.
        /// </summary>
        List<ICbnv> m_cbnvList = new List<ICbnv>();

        #endregion public MainTabForm()

        #region Init()

        void Init()
        {
            var ds = StartUp.Load(StartUp.Loai);

            // A Loai other than CB or NV hides no tab and loads nothing, so the list stays empty.
            switch (StartUp.Loai)
            {
                case "CB":
                    // CB mode keeps only the Socb, Pocb and Incb tabs visible and sets a fixed
                    // window height.
                    tabGlnv.Visibility = System.Windows.Visibility.Collapsed;
                    tabTaxnv.Visibility = System.Windows.Visibility.Collapsed;
                    this.Height = 310;
                    LoadCb(ds);
                    break;
                case "NV":
                    tabSocb.Visibility = System.Windows.Visibility.Collapsed;
                    tabPocb.Visibility = System.Windows.Visibility.Collapsed;
                    tabIncb.Visibility = System.Windows.Visibility.Collapsed;
                    LoadNv(ds);
                    break;
            }
        }

        #endregion Init()

        #region void LoadCb

        /// <summary>
        /// Only the first table of the result is read, and a DataSet with no tables leaves the list
        /// and the controls untouched. Each row's content string is handed to Canhbao, and the name
        /// column decides which controls receive its IsCheck, Dstk or SoNgay. Rows with other names
        /// are still added to the list, so StartUp.Save still writes them back.
        /// </summary>
        void LoadCb(DataSet ds)
        {
            if (ds.Tables.Count == 0) return;

            DataTable tbl = ds.Tables[0];

            foreach (DataRow item in tbl.Rows)
            {
                string name = item["name"].ToString();
                var cb = new Canhbao(name, item["content"].ToString());

                m_cbnvList.Add(cb);

                switch (name)
                {
                    case "SODUNOMAX":
                        grdSocb.chkSocbDuno.IsChecked = cb.IsCheck;
                        grdSocb.NumberAccountBox.Text = cb.Dstk;
                        break;
                    case "SOHDQH":
                        grdSocb.chkSocbHantt.IsChecked = cb.IsCheck;
                        grdSocb.txtSocbHantt.Value = cb.SoNgay;
                        break;
                    case "PODUNOMAX":
                        grdPocb.chkPocbDuno.IsChecked = cb.IsCheck;
                        grdPocb.PoAccountBox.Text = cb.Dstk;
                        break;
                    case "POHDQH":
                        grdPocb.chkPocbHantt.IsChecked = cb.IsCheck;
                        grdPocb.txtPocbHantt.Value = cb.SoNgay;
                        break;
                    // INMIN and INMAX set only a checkbox; no number is shown for them.
                    case "INMIN":
                        grdIncb.chkIncbMin.IsChecked = cb.IsCheck;
                        break;
                    case "INMAX":
                        grdIncb.chkIncbMax.IsChecked = cb.IsCheck;
                        break;
                    case "INHSD":
                        grdIncb.chkIncbHsd.IsChecked = cb.IsCheck;
                        grdIncb.txtIncbHsd.Value = cb.SoNgay;
                        break;
                }
            }
        }

        /// <summary>
        /// Mirror of LoadCb: walks the same objects in m_cbnvList and overwrites their fields from
        /// the controls, using the same name cases. A name added to one method therefore needs the
        /// same case in the other, or its edits are not saved.
        /// </summary>
        void SaveCb()
        {
            foreach (Canhbao item in m_cbnvList)
            {
                switch (item.Name)
                {
                    case "SODUNOMAX":
                        // IsChecked is a nullable bool and Value reads it directly, so each
                        // checkbox must be checked or unchecked, not indeterminate.
                        item.IsCheck = grdSocb.chkSocbDuno.IsChecked.Value;
                        item.Dstk = grdSocb.NumberAccountBox.Text;
                        break;
                    case "SOHDQH":
                        item.IsCheck = grdSocb.chkSocbHantt.IsChecked.Value;
                        item.SoNgay = (int)grdSocb.txtSocbHantt.nValue;
                        break;
                    case "PODUNOMAX":
                        item.IsCheck = grdPocb.chkPocbDuno.IsChecked.Value;
                        item.Dstk = grdPocb.PoAccountBox.Text;
                        break;
                    case "POHDQH":
                        item.IsCheck = grdPocb.chkPocbHantt.IsChecked.Value;
                        item.SoNgay = (int)grdPocb.txtPocbHantt.nValue;
                        break;
                    case "INMIN":
                        item.IsCheck = grdIncb.chkIncbMin.IsChecked.Value;
                        break;
                    case "INMAX":
                        item.IsCheck = grdIncb.chkIncbMax.IsChecked.Value;
                        break;
                    case "INHSD":
                        item.IsCheck = grdIncb.chkIncbHsd.IsChecked.Value;
                        item.SoNgay = (int)grdIncb.txtIncbHsd.nValue;
                        break;
                }
            }
        }

        #endregion void LoadCb

        #region void LoadNv

        /// <summary>
        /// Same flow as LoadCb, but for Nhacviec rows. Each case fills a checkbox and two editors
        /// on either the Taxnv or the Glnv tab: TuNgay goes in the first editor and SoNgay in the
        /// second.
        /// </summary>
        void LoadNv(DataSet ds)
        {
            if (ds.Tables.Count == 0) return;

            DataTable tbl = ds.Tables[0];

            foreach (DataRow item in tbl.Rows)
            {
                string name = item["name"].ToString();
                var nv = new Nhacviec(name, item["content"].ToString());

                m_cbnvList.Add(nv);

                switch (name)
                {
                    case "GTTHANG":
                        grdTaxnv.TaxTCheck.IsChecked = nv.IsCheck;
                        grdTaxnv.TaxTEditor1.Value = nv.TuNgay;
                        grdTaxnv.TaxTEditor2.Value = nv.SoNgay;
                        break;

                    case "GTQUY": 
                        grdTaxnv.TaxQCheck.IsChecked = nv.IsCheck;
                        grdTaxnv.TaxQEditor1.Value = nv.TuNgay;
                        grdTaxnv.TaxQEditor2.Value = nv.SoNgay;
                        break;

                    case "TNDN": 
                        grdTaxnv.TaxTndnCheck.IsChecked = nv.IsCheck;
                        grdTaxnv.TaxTndnEditor1.Value = nv.TuNgay;
                        grdTaxnv.TaxTndnEditor2.Value = nv.SoNgay;
                        break;

                    case "KHTSCD":
                        grdGlnv.TsCheck.IsChecked = nv.IsCheck;
                        grdGlnv.txtTs1.Value = nv.TuNgay;
                        grdGlnv.txtTs2.Value = nv.SoNgay;
                        break;

                    case "KHCCDC": 
                        grdGlnv.CcCheck.IsChecked = nv.IsCheck;
                        grdGlnv.txtCc1.Value = nv.TuNgay;
                        grdGlnv.txtCc2.Value = nv.SoNgay;
                        break;

                    case "PBDK":
                        grdGlnv.PbdkCheck.IsChecked = nv.IsCheck;
                        grdGlnv.PbdkEditor1.Value = nv.TuNgay;
                        grdGlnv.PbdkEditor2.Value = nv.SoNgay;
                        break;

                    case "PBCK":
                        grdGlnv.PbckCheck.IsChecked = nv.IsCheck;
                        grdGlnv.txtPbck1.Value = nv.TuNgay;
                        grdGlnv.txtPbck2.Value = nv.SoNgay;
                        break;

                    case "KCCK":
                        grdGlnv.KcckCheck.IsChecked = nv.IsCheck;
                        grdGlnv.KcckEditor1.Value = nv.TuNgay;
                        grdGlnv.KcckEditor2.Value = nv.SoNgay;
                        break;
                }
            }
        }

        /// <summary>
        /// The foreach casts every entry to Nhacviec. That holds only because in NV mode the list
        /// was filled by LoadNv alone.
        /// </summary>
        void SaveNv()
        {
            foreach (Nhacviec item in m_cbnvList)
            {
                switch (item.Name)
                {
                    case "GTTHANG":
                        item.IsCheck = grdTaxnv.TaxTCheck.IsChecked.Value;
                        item.TuNgay = (int)grdTaxnv.TaxTEditor1.Value;
                        item.SoNgay = (int)grdTaxnv.TaxTEditor2.Value;
                        break;

                    case "GTQUY":
                        item.IsCheck = grdTaxnv.TaxQCheck.IsChecked.Value;
                        item.TuNgay = (int)grdTaxnv.TaxQEditor1.Value;
                        item.SoNgay = (int)grdTaxnv.TaxQEditor2.Value;
                        break;

                    case "TNDN":
                        item.IsCheck = grdTaxnv.TaxTndnCheck.IsChecked.Value;
                        item.TuNgay = (int)grdTaxnv.TaxTndnEditor1.Value;
                        item.SoNgay = (int)grdTaxnv.TaxTndnEditor2.Value;
                        break;

                    case "KHTSCD":
                        item.IsCheck = grdGlnv.TsCheck.IsChecked.Value;
                        item.TuNgay = (int)grdGlnv.txtTs1.Value;
                        item.SoNgay = (int)grdGlnv.txtTs2.Value;
                        break;

                    case "KHCCDC":
                        item.IsCheck = grdGlnv.CcCheck.IsChecked.Value;
                        item.TuNgay = (int)grdGlnv.txtCc1.Value;
                        item.SoNgay = (int)grdGlnv.txtCc2.Value;
                        break;

                    case "PBDK":
                        item.IsCheck = grdGlnv.PbdkCheck.IsChecked.Value;
                        item.TuNgay = (int)grdGlnv.PbdkEditor1.Value;
                        item.SoNgay = (int)grdGlnv.PbdkEditor2.Value;
                        break;

                    case "PBCK":
                        item.IsCheck = grdGlnv.PbckCheck.IsChecked.Value;
                        item.TuNgay = (int)grdGlnv.txtPbck1.Value;
                        item.SoNgay = (int)grdGlnv.txtPbck2.Value;
                        break;

                    case "KCCK":
                        item.IsCheck = grdGlnv.KcckCheck.IsChecked.Value;
                        item.TuNgay = (int)grdGlnv.KcckEditor1.Value;
                        item.SoNgay = (int)grdGlnv.KcckEditor2.Value;
                        break;
                }
            }
        }

        #endregion void LoadNv

        #region void Save

        /// <summary>
        /// In NV mode, both tabs must pass CheckValid before anything is copied. If either fails,
        /// the handler returns early: nothing is written and the dialog stays open. CB mode has no
        /// such check.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            switch (StartUp.Loai)
            {
                case "CB":
                    SaveCb();
                    break;
                case "NV":
                    if (!grdTaxnv.CheckValid()) return;
                    if (!grdGlnv.CheckValid()) return;

                    SaveNv();
                    break;
            }

            // Writes every object in the list, edited or not. Closing then lets the ShowDialog
            // call in StartUp.Run return.
            StartUp.Save(StartUp.Loai, m_cbnvList);

            this.Close();
        }

        /// <summary>
        /// Selects the first tab that Init left visible and puts focus on its first checkbox.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            switch (StartUp.Loai)
            {
                case "CB":
                    tabCtrl.SelectedItem = tabSocb;
                    grdSocb.chkSocbDuno.Focus();
                    break;
                case "NV":
                    tabCtrl.SelectedItem = tabTaxnv;
                    grdTaxnv.TaxTCheck.Focus();
                    break;
            }            
        }
        #endregion void Save
    }
}
