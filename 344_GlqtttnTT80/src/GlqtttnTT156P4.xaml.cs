#pragma warning disable 1591

namespace GlqtttnTT80
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// GlqtttnTT156F4
    /// </summary>
    public partial class GlqtttnTT156F4 : SmReport.FormFilter, System.Windows.Markup.IComponentConnector {
        
        
#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        /// <summary>
        /// Set to this window itself when the root element is connected; its Loaded event drives
        /// the default file name.
        /// </summary>
        internal GlqtttnTT156F4 FrmGlqtttnTT156F3;
        
        internal JalroTra.ConfirmGridView grdConfirm;
        
        internal System.Windows.Controls.GroupBox gp1;
        
        internal JalroTra.GridLayout grd1;
        
        internal System.Windows.Controls.TextBlock lblPath;
        
        internal System.Windows.Controls.TextBox txtPath;
        
        private bool _contentLoaded;
#endif
        
        /// <summary>
        /// 0 while the report template matches neither GLQTTTN1 nor GLQTTTN2, 1 for GLQTTTN1 and 2
        /// for GLQTTTN2; passed to HTKK.Save to pick the export layout.
        /// </summary>
        private int type = 0;
        
        public GlqtttnTT156F4()
        {
            this.InitializeComponent();
        }
        
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If the save reports failure, the window stays open and no completion message is
            // shown.
            if (!HTKK.Save(txtPath.Text, StartUp.dtGlthuetk1tt151, type)) return;
            JalroTra.ExMessageBox.Show(1510, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fr = new Microsoft.Win32.SaveFileDialog();
            string xmlDir = System.IO.Path.GetDirectoryName(txtPath.Text);
            // This changes the current directory of the whole process, so the dialog opens in the
            // folder of the current path.
            if (System.IO.Directory.Exists(xmlDir)) System.IO.Directory.SetCurrentDirectory(xmlDir);
            // With no overwrite prompt, picking an existing file replaces it on save without
            // asking.
            fr.OverwritePrompt = false;
            fr.AddExtension = true;
            fr.DefaultExt = "xml";
            fr.Filter = "File HTKK (*.Xml)|*.xml";
            fr.FileName = System.IO.Path.GetFileName(txtPath.Text);
            if (fr.ShowDialog() == true) txtPath.Text = fr.FileName;
        }
        
        /// <summary>
        /// The name is built in three passes: a default form, a template-specific override, then
        /// the supplementary prefix. Later passes overwrite earlier ones, so this order must be
        /// kept.
        /// </summary>
        private void FrmGlqtttnTT156F4_Loaded(object sender, RoutedEventArgs e)
        {
            string name = "";

            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // For example, 1 Jan 2021 to 31 Dec 2021 gives
                // 03_TNDN_2021_01012021_31122021_231.xml.
                name = string.Format("03_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_231.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                if (StartUp.M_VER_HTKK_NEW.Trim().Equals("3"))
                    if (StartUp.Nam1 > 2020)
                        name = string.Format("03_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_239.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                    else
                        name = string.Format("03_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_239.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);

            }
            else
            {
                name = string.Format("03_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
            }

                // A template starting with GLQTTTN1 replaces the default name and sets the export
                // type.
                if (StartUp.Mau_bc.StartsWith("GLQTTTN1"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    name = string.Format("03_1A_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_231.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                    if (StartUp.M_VER_HTKK_NEW.Trim().Equals("3"))
                        if (StartUp.Nam1 > 2020)
                            name = string.Format("03_1A_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_239.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                        else
                            name = string.Format("03_1A_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}_239.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                }
                else
                {
                    name = string.Format("03_1A_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                }

                type = 1;
            }
            if (StartUp.Mau_bc.StartsWith("GLQTTTN2"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // The quarter value is padded to two digits, so 4 and 2021 give
                    // 01A_TNDN_042021_231.xml.
                    name = string.Format("01A_TNDN_{0:00}{1:0000}_231.xml", StartUp.GetQui(StartUp.ngay_ct2), StartUp.ngay_ct2.Year);
                    if (StartUp.M_VER_HTKK_NEW.Trim().Equals("3"))
                        if (StartUp.Nam1 > 2020)
                            name = string.Format("01A_TNDN_{0:00}{1:0000}_239.xml", StartUp.GetQui(StartUp.ngay_ct2), StartUp.ngay_ct2.Year);
                        else
                            name = string.Format("01A_TNDN_{0:00}{1:0000}_239.xml", StartUp.GetQui(StartUp.ngay_ct2), StartUp.ngay_ct2.Year);
                }
                else
                {
                    name = string.Format("01A_TNDN_{0:00}{1:0000}.xml", StartUp.GetQui(StartUp.ngay_ct2), StartUp.ngay_ct2.Year);
                }

                type = 2;
            }
            // The prefix goes on after the form is chosen, so every form gets it, e.g.
            // bs2_03_TNDN_2021_01012021_31122021.xml.
            if (StartUp.Bo_sung > 0) name = string.Format("bs{0}_", StartUp.Bo_sung) + name;
            // No separator is inserted here, so K_XML has to end with one for the file to land
            // inside that folder.
            txtPath.Text = StartUp.K_XML + name;

            LorlaNor.SysFunc.LoadIcon(this);
        }
        
#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GlqtttnTT80;component/glqtttntt28f4.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\GlqtttnTT156F4.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.FrmGlqtttnTT156F3 = ((GlqtttnTT156F4)(target));
            
            #line 7 "..\..\GlqtttnTT156F4.xaml"
            this.FrmGlqtttnTT156F3.Loaded += new System.Windows.RoutedEventHandler(this.FrmGlqtttnTT156F4_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.grdConfirm = ((JalroTra.ConfirmGridView)(target));
            
            #line 13 "..\..\GlqtttnTT156F4.xaml"
            this.grdConfirm.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
            
            #line default
            #line hidden
            return;
            case 3:
            this.gp1 = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 4:
            this.grd1 = ((JalroTra.GridLayout)(target));
            return;
            case 5:
            this.lblPath = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            
            #line 75 "..\..\GlqtttnTT156F4.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.txtPath = ((System.Windows.Controls.TextBox)(target));
            return;
            }
            // Reached only for a connection id that no case above handles.
            this._contentLoaded = true;
        }
#endif
    }
}
