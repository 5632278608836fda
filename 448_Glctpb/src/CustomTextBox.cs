/*
 * Derives an editor control that swallows Space and Escape, forces upper-case typing with a
 * maximum length taken from the table field list, and right-aligns its text when focus leaves. The
 * inner TextBox is found by a recursive walk of the visual tree after the template is applied.
 * Because of that, the casing and length rules take effect only once OnApplyTemplate has run.
 */
using System;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using LordeVik;
using JalroTra;

namespace Glctpb
{
    class CustomTextBox : XamTextEditor
    {
        // Thong so DB
        private int sizeLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");

        public CustomTextBox()
            : base()
        {
        }

        //-----------------------------------------------
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Marking the key handled keeps it from the base editor, so a space can never be
                // typed into the field.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
            else base.OnPreviewKeyDown(e);
        }

        //-----------------------------------------------
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            // Example: with sizeLen 8, the text " 12 " trims to "12" and is padded to six spaces
            // followed by 12.
            this.Text = this.Text.Trim().PadLeft(sizeLen);
        }

        //-----------------------------------------------
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            EnumVisual(this);
        }

        private void EnumVisual(Visual myVisual)
        {
            if (myVisual == null) return;
            // The walk stops at the first TextBox on each branch, and that TextBox's own children
            // are not visited.
            if (myVisual is TextBox)
            {
                (myVisual as TextBox).CharacterCasing = CharacterCasing.Upper;
                (myVisual as TextBox).MaxLength = ListFunc.GetLengthColumn(StartUp.TableFields, "so_ct01");
            }
            else
            {
                // enumerate all the Visual child
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
                {
                    Visual child = VisualTreeHelper.GetChild(myVisual, i) as Visual;
                    EnumVisual(child);
                }
            }
        }
    }
}
