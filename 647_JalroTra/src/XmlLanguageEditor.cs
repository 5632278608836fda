/*
 * Opens an XmlEditor window over a form's language XML file and helps fill empty captions from a
 * default-caption column. An AutoTranslate dictionary, loaded from the languagedictionary table
 * when the object is built, supplies Vietnamese and English lookups. English can go through
 * ControlFunction.TranslateText instead when the editor's IsTransGoogle is set. ShowEditor creates
 * the window and wires the key and layout handlers, which use _editor and so work only while the
 * dialog is open.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Britevex.Languages;
using JalroTra;
using JalroTra.ControlLib;

using Infragistics.Windows.DataPresenter;
using System.Windows.Markup;
using InControl = Infragistics.Windows.Editors;
using InDataG = Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;

namespace JalroTra
{
    public class XmlLanguageEditor : LanguageEditor
    {
        private XmlEditor _editor;
        private AutoTranslate _trans = new AutoTranslate();
        public XmlLanguageEditor()
        {
            // The first table of the result becomes the dictionary; this query runs every time an
            // XmlLanguageEditor is constructed.
            _trans.Data = Sql.ExcuteReader(new SqlCommand("SELECT * FROM languagedictionary")).Tables[0];
        }
        private void DataView_FieldLayoutInitialized(object sender,
             Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // Gives the first field a width of 300 and every other field 200; a layout with no
            // fields is left alone.
            if (_editor.DataView.FieldLayouts.Count > 0)
            {
                Infragistics.Windows.DataPresenter.FieldLayout fldLayout = _editor.DataView.FieldLayouts[0];
                if (fldLayout.Fields.Count > 0)
                    fldLayout.Fields[0].Width = new Infragistics.Windows.DataPresenter.FieldLength(300);

                for (int i = 1; i < fldLayout.Fields.Count; i++)
                    fldLayout.Fields[i].Width = new Infragistics.Windows.DataPresenter.FieldLength(200);
            }
        }
        private void editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // F6 fills Vietnamese captions; with Ctrl held it fills every record, otherwise
                // only the active one.
                case Key.F6:
                    this.AutoVietnameseTranslate(Keyboard.Modifiers == ModifierKeys.Control);
                    break;
                // F9 fills English for the active record only, whatever modifier keys are held.
                case Key.F9:
                    this.AutoEnglishTranslate(false);
                    break;
            }
        }
        public AutoTranslate AutoTranslateProvider
        {
            get { return _trans; }
        }

        private void AutoVietnameseTranslate(bool translateAll)
        {
            InDataG.DataRecord rec;
            string captionDefault;
            string caption;

            // Single mode returns without change when no data record is active or when its
            // Vietnamese cell already has non-blank text.
            if (!translateAll)
            {
                rec = _editor.DataView.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (rec == null)
                    return;

                caption = rec.Cells[_trans.VietnamseFieldName].Value as string;
                if (caption != null && caption.Trim() != "")
                    return;

                captionDefault = rec.Cells[_trans.DefaultCaptionFieldName].Value as string;
                rec.Cells[_trans.VietnamseFieldName].Value = _trans.ToVienamese(captionDefault);
            }
            else
            {
                // All-records mode skips records whose Vietnamese cell holds non-blank text and
                // fills the rest from the default caption.
                for (int i = 0; i < _editor.DataView.Records.Count; i++)
                {
                    rec = _editor.DataView.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    caption = rec.Cells[_trans.VietnamseFieldName].Value as string;
                    if (caption != null && caption.Trim() != "")
                        continue;

                    captionDefault = rec.Cells[_trans.DefaultCaptionFieldName].Value as string;
                    rec.Cells[_trans.VietnamseFieldName].Value = _trans.ToVienamese(captionDefault);
                }
            }
        }


        private void AutoEnglishTranslate(bool translateAll)
        {
            InDataG.DataRecord rec;
            string captionDefault;
            string caption;

            if (!translateAll)
            {
                rec = _editor.DataView.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (rec == null)
                    return;

                caption = rec.Cells[_trans.EnglishFieldName].Value as string;
                if (caption != null && caption.Trim() != "")
                    return;

                captionDefault = rec.Cells[_trans.DefaultCaptionFieldName].Value as string;
                if (!_editor.IsTransGoogle)
                {
                    // This path upper-cases the default caption before the dictionary lookup; the
                    // all-records path passes it unchanged.
                    rec.Cells[_trans.EnglishFieldName].Value = _trans.ToEnglish(captionDefault.ToUpper());
                }
                else
                {
                    // With IsTransGoogle set, the text goes to ControlFunction.TranslateText with
                    // the editor's LanguageCode and UTF-8 instead of the dictionary.
                    rec.Cells[_trans.EnglishFieldName].Value = ControlFunction.TranslateText(captionDefault, _editor.LanguageCode, Encoding.UTF8);
                }
            }
            else
            {
                for (int i = 0; i < _editor.DataView.Records.Count; i++)
                {
                    rec = _editor.DataView.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    caption = rec.Cells[_trans.EnglishFieldName].Value as string;
                    if (caption.Trim() != "")
                        continue;

                    captionDefault = rec.Cells[_trans.DefaultCaptionFieldName].Value as string;
                    if (!_editor.IsTransGoogle)
                    {
                        rec.Cells[_trans.EnglishFieldName].Value = _trans.ToEnglish(captionDefault);
                    }
                    else
                    {
                        rec.Cells[_trans.EnglishFieldName].Value = ControlFunction.TranslateText(captionDefault, _editor.LanguageCode, Encoding.UTF8);
                    }
                }
            }
        }
        public override void ShowEditor(Window winForm, string winId)
        {
            _editor = new XmlEditor();
            _editor.EscToClose = true;
            _editor.PreviewKeyDown += new KeyEventHandler(editor_PreviewKeyDown);

            _editor.DataView.FieldLayoutInitialized += new EventHandler<InDataG.Events.FieldLayoutInitializedEventArgs>(DataView_FieldLayoutInitialized);
            // Language files sit under Lang in the application folder, one per window id; e.g.
            // winId Main gives Lang\Main.xml.
            string path = IO.AppPath + @"\Lang\";

            // When CreateOrUpdateData reports failure, the window already created is closed and no
            // file is opened.
            if (!this.CreateOrUpdateData(winForm, winId))
            {
                _editor.Close();
                return;
            }

            _editor.XmlFileName = path + winId + ".xml";
            // Rows come from the Object elements under the file's root Form element.
            _editor.XPath = "Form/Object";

            _editor.Title = "Ngôn ngữ. F6/^F6-Dịch tiếng Việt, F9/^F9-Dịch tiếng Anh";

            _editor.ShowDialog();
            // ShowDialog blocks until the window closes, so clearing _editor here ends the time in
            // which the key and layout handlers can use it.
            _editor = null;
        }

        /// <summary>
        /// Adds AutoCompleteTextBox to the controls the base class skips; anything the base class
        /// excludes stays excluded.
        /// </summary>
        protected override bool IsNotTranslateObject(Visual obj)
        {
            if (base.IsNotTranslateObject(obj))
                return true;

            if (obj is AutoCompleteTextBox)
                return true;

            return false;
        }
    }
}
