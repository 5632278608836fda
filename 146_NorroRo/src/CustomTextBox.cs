/*
 * Editor for a document number field. It swallows Space and Escape, and forces its inner TextBox
 * to upper case with a maximum length taken from the so_ct01 column. When it loses focus, it trims
 * the text and left-pads it with spaces to the database length of so_ct.
 */
using System;
using Infragistics.Windows.Editors;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using JalroTra;
using LordeVik;

namespace NorroRo
{
    class CustomTextBox: XamTextEditor
    {
        /// <summary>
        /// Read once when the control is constructed and used as the total width for padding.
        /// </summary>
        private int sizeLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if(e.Key==Key.Space) 
                {
                    e.Handled = true;
                    return;
                }

            if(e.Key==Key.Escape) 
                {
                    e.Handled = true;
                    return;
                }
            
            base.OnPreviewKeyDown(e);
        }
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            // Runs after the base handler; with a length of 8, " 42 " becomes six spaces followed
            // by 42.
            this.Text = this.Text.Trim().PadLeft(sizeLen);

        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            EnumVisual(this);
        }
        /// <summary>
        /// Depth-first walk of the visual tree below the editor, called from OnApplyTemplate
        /// because the template parts exist only after it is applied. The walk stops descending at
        /// a TextBox, so only the first TextBox on each branch is configured.
        /// </summary>
        private void EnumVisual(Visual myVisual)
        {
            if (myVisual == null)
            {
                return;
            }
            if (myVisual is TextBox)
            {
                (myVisual as TextBox).CharacterCasing = CharacterCasing.Upper;
                (myVisual as TextBox).MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "so_ct01");
            }
            else
            {
                // Recursively call this method.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
                {
                    Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                    EnumVisual(childVisual);
                }
            }           
        }
    }
}
