/*
 * Sets up report export handling for a DevExpress report: it decides which export commands it
 * takes over, and snaps control positions and widths to column boundaries. It can also save
 * control visibility by name and restore it onto the same report or freshly loaded subreports, and
 * widen pages to fit oversized bricks. The state passed to the constructor (report, data set,
 * object, file name and optional detail band) is shared by the members. Visibility must be
 * captured with the first ChgWidth overload before the second overload can restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using System.Drawing.Imaging;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting;
using System.Data;
using System.Drawing.Printing;
using SysLib;

namespace SysReport
{
    public partial class ExportCommandHandler : ICommandHandler
    {
        string _formTitle = "";
        XtraReport _report = null;
        DataSet _ds = null;
        SysObject _sysObj = null;
        string _filename = "";
        /// <summary>
        /// Detail band; it stays null when the five-argument constructor is used, and
        /// CanHandleCommand depends on that.
        /// </summary>
        DevExpress.XtraReports.UI.Band _detail;
        public ExportCommandHandler(string _title, XtraReport _report, DataSet ds, SysObject _sysObj, string _filename)
        {
            _formTitle = _title;
            this._report = _report;
            this._ds = ds;
            this._sysObj = _sysObj;
            this._filename = _filename;
        }
        /// <summary>
        /// Same as the five-argument constructor but also stores a detail band, which makes
        /// CanHandleCommand decline every export command.
        /// </summary>
        public ExportCommandHandler(string _title, XtraReport _report, DataSet ds, SysObject _sysObj, string _filename, DevExpress.XtraReports.UI.Band detail)
        {
            _formTitle = _title;
            this._report = _report;
            this._ds = ds;
            this._sysObj = _sysObj;
            this._filename = _filename;
            this._detail = detail;
        }
        /// <summary>
        /// Lookup table for ExtractNum: entry 0 supplies replacement characters by position, and
        /// each later entry lists the characters to replace.
        /// </summary>
        static string[] bookmarkPoints_ = new string[] { "구|/", "1. 심사대상교량 현황 및 성능평가결과", "라. 교량바닥판 손상도 평가(정밀 안전진단)", "(1) 구성요소 손상도 평가", 
            "1) 주거더", "주거더 바닥판 지간 구간 손상도 평가표", "표 3-6.", "가) 손상사진", "나) 판별 개별 보수.보강 기준 및 상세도", "부록", "EI점검", "교량 보고서", "건교부고시 제2013-722호", "안_총괄표" };
        /// <summary>
        /// Walks entries 1 onward and replaces every character of entry i in the input with the
        /// single character at index i-1 of entry 0; replacements run in table order, so later
        /// entries see the results of earlier ones.
        /// </summary>
        private static string ExtractNum(string str)
        {
            for(int i=1; i<bookmarkPoints_.Length; i++)
            {
                for (int j = 0; j < bookmarkPoints_[i].Length; j++)
                {
                    str = str.Replace(bookmarkPoints_[i].Substring(j, 1), bookmarkPoints_[0].Substring(i-1, 1));
                }
            }

            return str;
        }
        /// <summary>
        /// Records each control's Visible flag under its Name, recursing into child controls.
        /// Dictionary.Add throws ArgumentException if two controls share a name or the dictionary
        /// already holds one.
        /// </summary>
        private void ChgWidth(XRControlCollection controls, Dictionary<String, bool> allwidthcol)
        {
            foreach (XRControl control in controls)
            {
                allwidthcol.Add(control.Name, control.Visible);
                if (control.Controls.Count > 0) ChgWidth(control.Controls, allwidthcol);
            }
        }
        /// <summary>
        /// Restores Visible flags saved by the other overload; controls whose names are absent keep
        /// their current visibility.
        /// </summary>
        private void ChgWidth(Dictionary<String, bool> allwidthcol, XRControlCollection controls)
        {
            foreach (XRControl control in controls)
            {
                // A subreport gets a new XtraReport bound to the shared data set and loaded from
                // its layout URL, replacing its previous source, so the saved flags are applied to
                // the newly loaded controls.
                if (control.GetType() == typeof(XRSubreport))
                {
                    XRSubreport sr = (XRSubreport)control;
                    XtraReport rt = new XtraReport();
                    rt.DataSource = _ds;
                    rt.LoadLayout(sr.ReportSourceUrl);
                    sr.ReportSource = rt;
                    ChgWidth(allwidthcol, sr.ReportSource.Controls);
                }
                else
                {
                    if (allwidthcol.ContainsKey(control.Name))
                        control.Visible = allwidthcol[control.Name];
                    if (control.Controls.Count > 0) ChgWidth(allwidthcol, control.Controls);
                }
            }
        }

        /// <summary>
        /// 컨트롤 위치와 넓이를 열 기준 위치에 맞추기
        /// </summary>
         void SetFormatWidth(XtraReport report, Band detail, XRControlCollection collec, float[] columnWidthAll, float colmnMultiWidth, bool fixedWidth, int depth)
        {
            try
            {
                float tempWidth = 0;
                foreach (XRControl control in collec)
                {
                    if (control.Controls.Count > 0)
                    {
                        if (control.GetType() == typeof(XRTableCell))
                        {
                            // A cell that holds controls passes its own boundary as the offset, so
                            // its children are positioned relative to the column, and moves them
                            // without fixed left.
                            float cw = columnWidthAll[Convert.ToInt32(colmnMultiWidth + Math.Round(control.LeftF))];
                            SetFormatWidth(report, detail, control.Controls, columnWidthAll, cw, false, depth + 1);
                        }
                        else
                        {
                            // Only top-level containers and tables are resized here; nested
                            // non-table containers just pass their position down.
                            if (depth == 0 || control.GetType() == typeof(XRTable))
                            {
                                float left = columnWidthAll[Convert.ToInt32(colmnMultiWidth + Math.Round(control.LeftF))];
                                if (fixedWidth) control.LeftF = left;
                                int end = Convert.ToInt32(Math.Round(left + control.WidthF));
                                float right = end <= columnWidthAll.Length - 1 ? columnWidthAll[end] : columnWidthAll[columnWidthAll.Length - 1];
                                // Equal boundaries mean the right edge fell inside the same
                                // column, so the scan looks for the next distinct boundary to give
                                // a nonzero width.
                                if (left == right)
                                {
                                    for (int i = end; i < columnWidthAll.Length; i++)
                                    {
                                        if (columnWidthAll[i] != right)
                                        {
                                            right = columnWidthAll[i];
                                            break;
                                        }
                                    }
                                }
                                control.WidthF = right - left;
                            }
                            // The first container to set an offset fixes it for all deeper levels;
                            // a nonzero offset is never replaced.
                            SetFormatWidth(report, detail, control.Controls, columnWidthAll, colmnMultiWidth == 0 ? control.LeftF : colmnMultiWidth, fixedWidth, depth + 1);
                        }
                    }
                    else if (control.GetType() == typeof(XRLine))
                    {
                        control.Visible = false;
                    }
                    else if (control.GetType() == typeof(XRLabel) || control.GetType() == typeof(XRTableCell) || control.GetType() == typeof(XRCheckBox) || control.GetType() == typeof(XRRichText))
                    {
                        foreach (XRBinding bind in control.DataBindings)
                        {
                            // A Text binding whose data member contains the mark token puts that
                            // member's name, minus the prefix and suffix tokens, into the
                            // control's text.
                            if (bind.PropertyName == "Text" && bind.DataMember.Contains("<mark>"))
                                control.Text = bind.DataMember.Replace("<prefix>", "").Replace("<suffix>", "");
                        }

                        if (!string.IsNullOrEmpty(control.Text.Trim()))
                        {
                            // When the bool overload returns false for a control with text, it is
                            // left unsized.
                            if (!SetFormatWidth(report, control, detail)) continue;
                        }

                        if (control.GetType() == typeof(XRTableCell) && tempWidth == 0)
                            tempWidth = control.Parent.Parent.WidthF;

                        float length = columnWidthAll[Convert.ToInt32(colmnMultiWidth + Math.Round(control.LeftF))];
                        if (fixedWidth) control.LeftF = length;
                        int lengthEnd = Convert.ToInt32(Math.Round(length + control.WidthF));
                        float length1 = lengthEnd <= columnWidthAll.Length - 1 ? columnWidthAll[lengthEnd] : columnWidthAll[columnWidthAll.Length - 1];
                        if (length == length1)
                        {
                            for (int i = lengthEnd; i < columnWidthAll.Length; i++)
                            {
                                if (columnWidthAll[i] != length1)
                                {
                                    length1 = columnWidthAll[i];
                                    break;
                                }
                            }
                        }
                        control.WidthF = length1 - length;

                        if (control.GetType() == typeof(XRTableCell))
                        {
                            float temp = 0;
                            for (int i = 0; i < control.Parent.Controls.Count; i++)
                            {
                                temp += control.Parent.Controls[i].WidthF;
                            }

                            // When the snapped cells of a row add up to more than the table width,
                            // every cell in the row is hidden, then ancestors are hidden upward
                            // until the next parent is the table. The break ends processing of the
                            // rest of this collection.
                            if (Math.Round(temp) > tempWidth)
                            {
                                for (int i = 0; i < control.Parent.Controls.Count; i++)
                                {
                                    control.Parent.Controls[i].Visible = false;
                                }

                                XRControl tdControl = control;
                                do
                                {
                                    tdControl.Parent.Visible = false;
                                    tdControl = tdControl.Parent;
                                } while (tdControl.Parent.GetType() != typeof(XRTable));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) 
            { 
                CommonFun.WriteLog(ex); 
            }
        }
        /// <summary>
        /// Takes over the spreadsheet, text, image and XPS exports only when no detail band was
        /// supplied; every other command returns false.
        /// </summary>
        public virtual bool CanHandleCommand(DevExpress.XtraPrinting.PrintingSystemCommand command, DevExpress.XtraPrinting.IPrintControl control)
        {
            switch (command)
            {
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportXls:
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportXlsx:
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportCsv:
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportTxt:
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportGraphic:
                case DevExpress.XtraPrinting.PrintingSystemCommand.ExportXps:
                    return _detail == null;
            }
            return false;
        }

        /// <summary>
        /// Event handler object; Report must be assigned before AdjustBrickSizes is attached or
        /// raised.
        /// </summary>
        private sealed class BrickSizeAdjuster
        {
            public XtraReport Report;

            public void AdjustBrickSizes(object sender, EventArgs e)
            {
                // Repeats the scan up to 21 times while the printing system has pages; each pass
                // may resize pages again.
                for (int pass = 0; Report.PrintingSystem.Pages.Count > 0 && pass <= 20; pass++)
                {
                    IEnumerable<Brick> bricks = Report.PrintingSystem.Pages.Cast<Brick>();
                    foreach (Brick brick in bricks)
                    {
                        foreach (Page page in Report.Pages)
                        {
                            DevExpress.XtraPrinting.Native.NestedBrickIterator iterator = new DevExpress.XtraPrinting.Native.NestedBrickIterator(page.InnerBricks);
                            while (iterator.MoveNext())
                            {
                                VisualBrick visualBrick = iterator.CurrentBrick as VisualBrick;
                                if (visualBrick == null) continue;

                                // A visual brick that starts at the same point as the page brick
                                // but is wider resizes the page to the brick's width. The height
                                // becomes the larger of brick and page height, so pages only grow.
                                if (visualBrick.Size.Width > brick.Size.Width
                                    && visualBrick.Location.X == brick.Location.X
                                    && visualBrick.Location.Y == brick.Location.Y)
                                {
                                    float height = visualBrick.Size.Height > page.Size.Height ? visualBrick.Size.Height : page.Size.Height;
                                    page.Size = new SizeF(visualBrick.Size.Width, height);
                                }
                            }
                        }
                    }
                }
            }
        }

    }

}
