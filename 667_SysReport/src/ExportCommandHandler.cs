/*
 * Adjusts an XtraReport's layout and scripts so that a print-preview export produces a usable
 * spreadsheet, and tells the preview which export and send commands it will handle. breakDown
 * walks the report's control tree and snaps each control's left edge and width to positions looked
 * up in a float array. Along the way it hides lines and overflowing table rows, and it calls
 * ExportScriptSourceIsHide to collapse controls whose print script hides them. Two recursive
 * helpers record control visibility by name and reapply it, reloading subreports from their layout
 * files with the shared export DataSet. A nested helper widens preview pages whose bricks overlap.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SysLib;
using SmErrorLib;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraReports.UserDesigner;


namespace SysReport
{
    public partial class ExportCommandHandler : ICommandHandler
    {
        #region private property
        string titile = "";
        /// <summary>
        /// Report whose ScriptsSource and controls the layout helpers read and rewrite.
        /// </summary>
        XtraReport report = null;
        /// <summary>
        /// Used as the DataSource of each subreport that convertVisibleInScriptSource rebuilds from
        /// its layout file.
        /// </summary>
        DataSet dsExport = null;
        SysObject sysObj = null;
        string fileName = "";
        /// <summary>
        /// Stays null when the five-argument constructor is used; a non-null value makes
        /// CanHandleCommand return false for every command.
        /// </summary>
        Band bandDetail = null;
        #endregion


        public ExportCommandHandler(string _title, XtraReport _report, DataSet ds, SysObject _sysObj, string _filename)
        {
            this.titile = _title;
            this.report = _report;
            this.dsExport = ds;
            this.sysObj = _sysObj;
            this.fileName = _filename;
         }

        /// <summary>
        /// Same as the five-argument constructor, but also stores a detail band, which turns off
        /// command handling.
        /// </summary>
        public ExportCommandHandler(string _title, XtraReport _report, DataSet ds, SysObject _sysObj, string _filename, Band detail)
        {
            this.titile = _title;
            this.report = _report;
            this.dsExport = ds;
            this.sysObj = _sysObj;
            this.fileName = _filename;
            this.bandDetail = detail;
        }

        #region convert

        private static readonly string[] textConvertTable = new string[] { "{({Field_TEST})}", "[[Field_TEST::::1::AS::col0]", "[Field_TEST::::1::AS::col0]", "{Field_TEST::::1::AS::col0}", "({col0:::1:)}", "[[col0:::1:]", "[col0:::1:]", "{col0:::1:}", "({col0:1:)}", "[[col0:1:]", "[col0:1:]", "{col0:1:}", "{(col0)}", "([([::1::AS::col0]", "[([::1::AS::col0]" };

        /// <summary>
        /// For each row i from 1 onward, every character of that row is replaced in the text by the
        /// single character at index i-1 of row 0. Each Replace call works on one char at a time,
        /// and the rows are applied in order, so a later row can change characters that an earlier
        /// row produced.
        /// </summary>
        private static string convertStringToCode(string text)
        {
            for (int i = 1; i < textConvertTable.Length; i++)
            {
                for (int j = 0; j < textConvertTable[i].Length; j++)
                {
                    text = text.Replace(textConvertTable[i][j], textConvertTable[0][i - 1]);
                }
            }

            return text;
        }

        /// <summary>
        /// Returns the cells of the first row of the first control whose exact type is XRTable and
        /// that has at least one row. When there is no such table, the input collection itself is
        /// returned. Subclasses of XRTable do not match.
        /// </summary>
        private XRControlCollection getFirstTableRowControls(XRControlCollection controls)
        {
            if (controls.Count > 0)
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    if (controls[i].GetType().Equals(typeof(XRTable)) && (controls[i] as XRTable).Rows.Count > 0)
                        return (controls[i] as XRTable).Rows[0].Controls;
                }
            }

            return controls;
        }

        
        /// <summary>
        /// scriptsource 中の visibleを表示されるように修正
        /// </summary>
        private void analyzeVisibleInScriptSource(XRControlCollection controls, Dictionary<string, bool> dicVisible)
        {
           // Recurses depth-first and records every control's current Visible value under its
           // Name. Dictionary.Add throws on a repeated name, so control names must be unique
           // across the whole tree.
           foreach (XRControl control in controls)
           {
               dicVisible.Add(control.Name, control.Visible);

               if (control.Controls.Count > 0)
               {
                   analyzeVisibleInScriptSource(control.Controls, dicVisible);
               }
           }
        }

        /// <summary>
        /// Reapplies the visibility recorded by analyzeVisibleInScriptSource to the controls with
        /// matching names; controls whose names were not recorded keep their current visibility.
        /// </summary>
        private void convertVisibleInScriptSource(Dictionary<string, bool> dicVisible, XRControlCollection controls)
        {
            foreach (XRControl control in controls)
            {
                // A subreport gets a new XtraReport bound to dsExport and loaded from
                // ReportSourceUrl, and recursion continues into that new report's controls instead
                // of the subreport's own children.
                if (control.GetType().Equals(typeof(XRSubreport)))
                {
                    XRSubreport subRepot = control as XRSubreport;

                    XtraReport sub = new XtraReport();

                    sub.DataSource = dsExport;
                    sub.LoadLayout(subRepot.ReportSourceUrl);
                    subRepot.ReportSource = sub;

                    convertVisibleInScriptSource(dicVisible, subRepot.ReportSource.Controls);
                    
                }
                else
                {
                    if (dicVisible.ContainsKey(control.Name))
                        control.Visible = dicVisible[control.Name];

                    if (control.Controls.Count > 0)
                    {
                        convertVisibleInScriptSource(dicVisible, control.Controls);
                    }
                }
            }
        }

        /// <summary>
        /// 環境で、レイアウト構成が変わるため、エクセルに出力する場合に、レイアウトを調整するプログラム
        /// </summary>
        private void breakDown(XtraReport report, Band band, XRControlCollection controls, float[] dic, float position, bool reset, int indexTableCell)
        {
            try
            {
                // Set from the enclosing table's width the first time a leaf table cell is met,
                // and used below to detect rows that have grown too wide.
                float totalWidth = 0;
                
                foreach (XRControl control in controls)
                {
                    if (control.Controls.Count > 0)
                    {
                        // A cell's children are placed relative to the cell's snapped left edge
                        // and keep their own LeftF, because reset is false.
                        if (control.GetType().Equals(typeof(XRTableCell)))
                        {
                            float positionCell = dic[Convert.ToInt32(position + Math.Floor(control.LeftF))];
                            breakDown(report, band, control.Controls, dic, positionCell, false, indexTableCell + 1);
                        }
                        else
                        {
                            // Containers are resized only at the top level (depth 0) or when they
                            // are tables; deeper containers keep their size, and only their
                            // children are processed.
                            if (indexTableCell == 0 || control.GetType().Equals(typeof(XRTable)))
                            {
                                float position1 = dic[Convert.ToInt32(position + Math.Floor(control.LeftF))];
                                if (reset) control.LeftF = position1;
                                float width1 = control.WidthF;
                                // The right edge is looked up from the snapped left plus the old
                                // width, clamped to the last entry of dic. Example: dic[10]=8,
                                // LeftF=10, WidthF=30 and dic[38]=36 give left 8 and width 28.
                                if ((Convert.ToInt32(Math.Floor(position1 + control.WidthF)) > (dic.Length - 1)))
                                    width1 = dic[dic.Length - 1];
                                else
                                    width1 = dic[Convert.ToInt32(Math.Floor(position1 + control.WidthF))];

                                // When the left and right edges snap to the same value, the scan
                                // moves forward to the first entry that differs so the width does
                                // not collapse to zero.
                                if (position1 == width1)
                                {
                                    for (int j = Convert.ToInt32(Math.Floor(position1 + control.WidthF)); j < dic.Length; j++)
                                    {
                                        if (dic[j] != width1)
                                        {
                                            width1 = dic[j];
                                            break;
                                        }
                                    }
                                }

                                width1 -= position1;
                                control.WidthF = width1;
                            }

                            // Children of a top-level container are offset by the container's own
                            // left edge; deeper levels pass the inherited offset through
                            // unchanged.
                            breakDown(report, band, control.Controls, dic, position == 0 ? control.LeftF : position, reset, indexTableCell + 1);
                        }
                    }
                    else
                    {
                        // Leaf lines are always hidden, and nothing else is done with them.
                        if (control.GetType().Equals(typeof(XRLine)))
                        {
                            control.Visible = false;
                            continue;
                        }

                        if ((control.GetType().Equals(typeof(XRLabel)) || control.GetType().Equals(typeof(XRTableCell)) ||
                                control.GetType().Equals(typeof(XRCheckBox)) || control.GetType().Equals(typeof(XRRichText))) ||
                                control.GetType().Equals(typeof(XRLine)))
                        {
                            #region std format correct

                            // Text bindings whose format string contains "time" have "{0:" and "}"
                            // stripped, so that "{0:X}" becomes "X" for the xlsx cell format.
                            foreach (XRBinding binding in control.DataBindings)
                            {
                                if (binding.PropertyName.Equals("Text") &&
                                        binding.FormatString.Contains("time"))
                                    control.XlsxFormatString = binding.FormatString
                                                                        .Replace("}", "")
                                                                        .Replace("{0:", "");
                            }

                            #endregion

                            #region script source analyze

                            if (!string.IsNullOrEmpty(control.Scripts.OnPrintOnPage))
                            {
                                // When the print script is found to hide the control, that helper
                                // has already collapsed the control and the band, so layout is
                                // skipped for it.
                                if (ExportScriptSourceIsHide(report, control, band))
                                    continue;
                            }

                            #endregion

                            #region Normality Version

                            if (control.GetType().Equals(typeof(XRTableCell)) && totalWidth == 0)
                                totalWidth = control.Parent.Parent.WidthF;

                            float position1 = dic[Convert.ToInt32(position + Math.Floor(control.LeftF))];
                            if (reset) control.LeftF = position1;
                            float width1 = control.WidthF;
                            if ((Convert.ToInt32(Math.Floor(position1 + control.WidthF)) > (dic.Length - 1)))
                                width1 = dic[dic.Length - 1];
                            else
                                width1 = dic[Convert.ToInt32(Math.Floor(position1 + control.WidthF))];

                            if (position1 == width1)
                            {
                                for (int j = Convert.ToInt32(Math.Floor(position1 + control.WidthF)); j < dic.Length; j++)
                                {
                                    if (dic[j] != width1)
                                    {
                                        width1 = dic[j];
                                        break;
                                    }
                                }
                            }

                            width1 -= position1;
                            control.WidthF = width1;


                            // After a cell is resized, the widths of all cells in its row are
                            // added up. If the floored sum is larger than the table width, every
                            // cell is hidden and so is each parent up to the one directly under
                            // the table. The loop then stops, leaving the row's remaining cells
                            // untouched.
                            if (control.GetType().Equals(typeof(XRTableCell)))
                            {
                                float widthRow = 0;
                                for (int i = 0; i < control.Parent.Controls.Count; i++)
                                {
                                    widthRow += control.Parent.Controls[i].WidthF;
                                }

                                if (Math.Floor(widthRow) > totalWidth)
                                {
                                    for (int i = 0; i < control.Parent.Controls.Count; i++)
                                        control.Parent.Controls[i].Visible = false;
                                    
                                    XRControl ctrl = control;
                                    do
                                    {
                                        ctrl.Parent.Visible = false;
                                        ctrl = ctrl.Parent;
                                    }
                                    while (!ctrl.Parent.GetType().Equals(typeof(XRTable)));
                                    
                                    break;
                                }
                            }

                            #endregion

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Finds the control's print handler in the report script by its name and copies text from
        /// there, tracking brace depth. Copying stops at depth zero once ".Visible = false;" has
        /// been seen. If that text then contains "this.e.PrintResult", the control is collapsed,
        /// the controls below it are moved up, and true is returned.
        /// </summary>
        private bool ExportScriptSourceIsHide(XtraReport report, XRControl control, Band band)
        {
            string scriptsSource = report.ScriptsSource;
            string scriptsSourceCode = control.Scripts.OnPrintOnPage;

            if (scriptsSource.Contains(scriptsSourceCode))
            {
                string getSource = scriptsSource.Substring(scriptsSource.IndexOf(scriptsSourceCode));

                string returnScpSource = "";
                int count = 0;
                foreach (char element in getSource)
                {
                    returnScpSource += element;

                    if (element.Equals('{'))
                        count++;
                    else if (element.Equals('}'))
                        count--;

                    if (returnScpSource.Contains(".Visible = false;") && count == 0)
                        break;
                }

                if (returnScpSource.Contains("this.e.PrintResult"))
                {
                    string detailScpSource = returnScpSource.Substring(returnScpSource.IndexOf("this.e.PrintResult"));

                    foreach (char element in detailScpSource)
                    {
                        if (element.Equals('t'))
                        {
                            // References to the control's name, and to its "_0" form, are
                            // rewritten in the script to use "this." followed by the name.
                            report.ScriptsSource = report.ScriptsSource.Replace(control.Name + ".", "this." + control.Name + ".")
                                                                       .Replace(control.Name + "_0", "this." + control.Name + ".");

                            // The height is saved before it is zeroed, so the band can shrink by
                            // the original amount.
                            float summaryH = control.HeightF;

                            // A cell cannot be removed by itself, so its whole table (parent of
                            // the row) is given zero height and hidden.
                            if (control.GetType().Equals(typeof(XRTableCell)))
                            {
                                (control.Parent.Parent as XRTable).HeightF = 0;
                                (control.Parent.Parent as XRTable).Visible = false;
                            }
                            else
                            {
                                control.Visible = false;
                                control.HeightF = 0;
                            }

                            XRControl parentCtrl = control;
                            // Walks upward until a control whose type name contains "Band" is
                            // reached, or until no parent is left.
                            while (parentCtrl.Parent != null && !parentCtrl.GetType().Name.Contains("Band"))
                                parentCtrl = parentCtrl.Parent;

                            foreach (XRControl below in parentCtrl.Controls)
                            {
                                XRControl checkControl = control;

                                if (control.GetType().Equals(typeof(XRTableCell)))
                                    checkControl = control.Parent.Parent;

                                // Each sibling lower than the hidden control gets that control's
                                // top. For example, a sibling at 50 below a control at 20 moves to
                                // 20, and its script references are also prefixed with "this.".
                                if (below.TopF > checkControl.TopF)
                                {
                                    below.TopF -= (below.TopF - checkControl.TopF);
                                    report.ScriptsSource = report.ScriptsSource.Replace(below.Name + ".", "this." + below.Name + ".");
                                }                                
                            }

                            band.HeightF -= summaryH;

                            return true;
                        }
                        else if (element.Equals(';'))
                            break;
                    }
                }
            }

            return false;
        }
        #endregion


        #region ICommandHandler メンバ

        /// <summary>
        /// Claims the six export and send commands, and only when no detail band was supplied;
        /// every other command is left to the default handling.
        /// </summary>
        public virtual bool CanHandleCommand(PrintingSystemCommand command, IPrintControl control)
        {
            return (command == PrintingSystemCommand.ExportGraphic ||
                command == PrintingSystemCommand.Export ||
                command == PrintingSystemCommand.ExportFile ||
                command == PrintingSystemCommand.SendXls ||
                command == PrintingSystemCommand.SendGraphic ||
                command == PrintingSystemCommand.SendFile) &&
                bandDetail == null;
        }
        #endregion

        /// <summary>
        /// Report must be set before MatchBrickWidths runs; the method's signature matches
        /// EventHandler, so it can be attached to a report event.
        /// </summary>
        private sealed class BrickWidthSynchronizer
        {
            public XtraReport Report;

            public void MatchBrickWidths(object sender, EventArgs e)
            {
                int count = 0;

                // GetIntersectedBricks is evaluated again on each pass, and the count caps the
                // work at 21 passes even when overlaps remain.
                while (Report.PrintingSystem.GetIntersectedBricks().Count > 0 && count <= 20)
                {
                    IEnumerable<Brick> intersectedBricks = Report.PrintingSystem.GetIntersectedBricks().Cast<Brick>();

                    foreach (Brick brick in intersectedBricks)
                    {
                        foreach (Page page in Report.Pages)
                        {
                            NestedBrickIterator iterator = new NestedBrickIterator(page.InnerBricks);

                            while (iterator.MoveNext())
                            {
                                VisualBrick visualBrick = iterator.CurrentBrick as VisualBrick;

                                if (visualBrick != null)
                                {
                                    // A visual brick at the same location as an intersected brick
                                    // but wider than it sets the page width to its own width, and
                                    // the page height becomes the larger of the two heights.
                                    if (visualBrick.Size.Width > brick.Size.Width &&
                                            visualBrick.Location.X == brick.Location.X &&
                                            visualBrick.Location.Y == brick.Location.Y)
                                    {
                                        page.Size = new SizeF(visualBrick.Size.Width,
                                                              visualBrick.Size.Height > page.Size.Height ? visualBrick.Size.Height : page.Size.Height);
                                    }
                                }
                            }
                        }
                    }

                    count++;
                }
            }
        }
    }
}
