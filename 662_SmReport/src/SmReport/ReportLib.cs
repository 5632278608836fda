/*
 * Prepares DevExpress report layouts before printing and adapts them for translation.
 * SetControlsFontFamily walks a report's control tree. It applies configured fonts, padding and
 * colour, and fills company, tax, signature and page labels from SysObj options and registration
 * rows. It rewrites number and date formats and attaches page-number handlers. Afterwards it loads
 * each referenced sub-report template and treats it the same way. MoveMST then lines up the tax
 * labels under the address label. SetControlsTranslate swaps captions, calculated-field literals
 * and "TEN" bindings for second-language ones, and logs unknown captions into dsExport.
 * GetTemplateBC and its helpers keep the local template files in step with layouts stored in the
 * dmbc table, compared by MD5 hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using JalroTra;
using System.Windows;
using System.Diagnostics;
using DevExpress.XtraReports.UI;
using StartupBase = JalroTra.StartupBase;
using LorlaNor;
using SysLib;
using Sql = JalroTra.Sql;
using SmErrorLib;
using System.Security.Cryptography;
using DevExpress.Data.Filtering;
using FontStyle = System.Drawing.FontStyle;
using PageInfo = DevExpress.XtraPrinting.PageInfo;
using PaddingInfo = DevExpress.XtraPrinting.PaddingInfo;
using TextAlignment = DevExpress.XtraPrinting.TextAlignment;

namespace SmReport
{
    /// <summary>
    /// Holds only static members and no state. Every option value is read from the SysObject passed
    /// in, except in MoveMST, which reads StartupBase.SysObj.
    /// </summary>
    public class ReportLib
    {
        /// <summary>
        /// Recursive pass over parent_control's children. Name and tag aliases pick the handling of
        /// each control. isFirst must be true only on the top-level call for one report, because
        /// only then are the refReport sub-reports loaded, processed and saved back to disk. lang
        /// is compared only with "việt - anh" for the second address label.
        /// </summary>
        public static void SetControlsFontFamily(
        object parent_control,
        string titleReport,
        SysObject SysObj,
        string refReport,
        string filePath,
        DataTable dtReport,
        bool isFirst,
        string lang
      ) {
            // Each font option is expected as "face;size", for example "Arial;9", split into
            // ["Arial","9"]. A DBNull option turns into an empty string and gives a one-element
            // array, so every later use checks Length > 1 before reading the size.
            string[] arrFontName = ((object)SysObj.GetOption("M_RFONTNAME")).ToString().Split(';');
            string[] arrTFont = ((object)SysObj.GetOption("M_RTFONT")).ToString().Split(';');
            string[] arrSFont = ((object)SysObj.GetOption("M_RSFONT")).ToString().Split(';');
            // The exact type check means a subclass of XtraReport is not matched. SmLib.dll is
            // appended as a script reference so that the generated BeforePrint scripts below can
            // call SmLib.SysFunc.GetDateString.
            if (parent_control.GetType().Equals(typeof(XtraReport))) {
                XtraReport c = parent_control as XtraReport;
                if (!string.IsNullOrEmpty(c.ScriptReferencesString))
                {
                    c.ScriptReferencesString += "\r\n";
                    c.ScriptReferencesString += "SmLib.dll";
                }
                else
                    c.ScriptReferencesString = "SmLib.dll";
            }
            // These remember the address and tax labels met at this recursion level only, because
            // each recursive call has its own copies. MoveMST at the end therefore only moves tax
            // labels whose address label sits in the same container.
            XRControl tmpLabel = (XRControl)null;
            XRControl tmpMST_NH = (XRControl)null;
            XRControl tmpMST = (XRControl)null;
            XRControl tmpMST2 = (XRControl)null;
            // Each handler is built lazily on the first matching page-info label of this call.
            // Later labels of the same name in the same container reuse that delegate.
            PrintOnPageEventHandler onPageNumber1 = null;
            PrintOnPageEventHandler onPageNumber2 = null;
            PrintOnPageEventHandler onPageNumber3 = null;
            // The recursive call runs before the control itself is handled, so nested children are
            // styled before their container's own settings are applied.
            foreach (XRControl control in ((XRControl)parent_control).Controls)
            {
                if (control.Controls.Count > 0)
                    ReportLib.SetControlsFontFamily((object)control, titleReport, SysObj, refReport, filePath, dtReport, false, lang);
                // Labels, table cells, check boxes and rich text get the text and font treatment.
                // Pivot grids are handled in the branch further below, and all other control types
                // are left unchanged.
                if (control.GetType().Equals(typeof(XRLabel)) || control.GetType().Equals(typeof(XRTableCell)) || (control.GetType().Equals(typeof(XRCheckBox)) || control.GetType().Equals(typeof(XRRichText))))
                {
                    // Tag tokens set these flags: NF gives flag1, NS flag2, NC flag3, I0 flag4 and
                    // NP flag5. They control font, colour, zero display and padding for this
                    // control only.
                    bool flag1 = false;
                    bool flag2 = false;
                    bool flag3 = false;
                    bool flag4 = false;
                    bool flag5 = false;
                    string str1 = "";
                    if (control.Tag != null)
                    {
                        // The Tag is split on ';' and each token is matched case-insensitively
                        // after trimming. For example "NF; lblmst" sets flag1 and makes "lblmst"
                        // the alias.
                        foreach (string str2 in control.Tag.ToString().Split(';'))
                        {
                            string upper = str2.Trim().ToUpper();
                            if (upper != null)
                            {
                                switch (upper)
                                {
                                    case "NF":
                                        flag1 = true;
                                        continue;
                                    case "NS":
                                        flag2 = true;
                                        continue;
                                    case "NC":
                                        flag3 = true;
                                        continue;
                                    case "I0":
                                        flag4 = true;
                                        continue;
                                    case "NP":
                                        flag5 = true;
                                        continue;
                                }
                            }
                            // Any token that is not a known flag becomes the alias used in the
                            // name comparisons below. If several such tokens are present, the last
                            // one wins.
                            str1 = str2.Trim();
                        }
                    }
                    // Without NP the padding is reset to 2 left and 2 right, 0 top and 0 bottom.
                    if (!flag5)
                        control.Padding = new PaddingInfo(2, 2, 0, 0);
                    // Without NC the designer's text colour is overridden with black.
                    if (!flag3)
                        control.ForeColor = System.Drawing.Color.Black;
                    // The title and signature-name labels are kept out of the general font and
                    // field logic. They are handled in the final else branch with the title and
                    // signature font options.
                    string[] specialNames = new string[9]
                    {
                        "lbltitle",
                        "lblten_ktt",
                        "lblten_ktt2",
                        "lblten_gd",
                        "lblten_gd2",
                        "lblten_thu_kho",
                        "lblten_thu_kho2",
                        "lblten_thu_quy",
                        "lblten_thu_quy2"
                    };
                    // A control counts as special if either its trimmed lower-case name or its tag
                    // alias is in the list.
                    if (!((IEnumerable<string>)specialNames).Contains<string>(control.Name.Trim().ToLower()) && !((IEnumerable<string>)specialNames).Contains<string>(str1.ToLower()))
                    {
                        // If no general font is configured, Arial is forced at the control's
                        // current size and style unless NF is set. For rich text, the RTF source
                        // has the current font name replaced with Arial instead.
                        if (((object)SysObj.GetOption("M_RFONTNAME")).Equals((object)DBNull.Value))
                        {
                            if (!flag1) {
                                if (!control.GetType().Equals(typeof(XRRichText)))
                                    control.Font = new System.Drawing.Font("Arial", control.Font.Size, control.Font.Style);
                                else
                                    ((XRRichText)(control as XRRichText)).Rtf = ((XRRichText)(control as XRRichText)).Rtf.Replace(control.Font.Name, "Arial");
                            }
                        }
                        else if (flag1 || flag2)
                        {
                            // This path needs a parsable positive size. With "Arial;9", NF keeps
                            // the face and sets size 9. NS sets the face to Arial and keeps the
                            // size. NF together with NS rebuilds the same font and changes
                            // nothing.
                            if (arrFontName.Length > 1)
                            {
                                float result = -1f;
                                float.TryParse(arrFontName[1], out result);
                                if ((double)result > 0.0)
                                {
                                    // Only NS touches rich text, and only its face, through the
                                    // RTF replacement. NF size changes skip XRRichText.
                                    if (flag1 && flag2) {
                                        if (!control.GetType().Equals(typeof(XRRichText)))
                                            control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, control.Font.Style);
                                    }
                                    else if (flag1) {
                                        if (!control.GetType().Equals(typeof(XRRichText)))
                                            control.Font = new System.Drawing.Font(control.Font.Name, result, control.Font.Style);
                                    }
                                    else if (flag2) {
                                        if (!control.GetType().Equals(typeof(XRRichText)))
                                            control.Font = new System.Drawing.Font(arrFontName[0], control.Font.Size, control.Font.Style);
                                        else
                                            ((XRRichText)(control as XRRichText)).Rtf = ((XRRichText)(control as XRRichText)).Rtf.Replace(control.Font.Name, arrFontName[0]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no NF or NS tag, both the configured face and size are applied.
                            // Rich text only gets the face swapped in its RTF. An unparsable or
                            // zero size leaves the font alone.
                            if (arrFontName.Length > 1)
                            {
                                float result = -1f;
                                float.TryParse(arrFontName[1], out result);
                                if ((double)result > 0.0) {
                                    if (!control.GetType().Equals(typeof(XRRichText)))
                                        control.Font = new System.Drawing.Font(arrFontName[0], result, control.Font.Style);
                                    else
                                        ((XRRichText)(control as XRRichText)).Rtf = ((XRRichText)(control as XRRichText)).Rtf.Replace(control.Font.Name, arrFontName[0]);
                                }
                            }
                        }
                        // The fixed notice text is shown first. It is replaced only when
                        // registration row 12 holds "TRUE" (case-insensitive), and then company
                        // name row 0 is used.
                        if (control.Name.Trim().ToLower().Equals("lblten_cty") || str1.ToLower().Equals("lblten_cty"))
                        {
                            control.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                            // GetRegInfo is called again for each row access. The table must hold
                            // at least 13 rows or the indexer throws.
                            if (SysObj.GetRegInfo() != null && ((object)SysObj.GetRegInfo().Rows[12]["content"]).ToString().ToUpper().Equals("TRUE"))
                            {
                                // M_UPPER_CO_REP gives four styles. "1" keeps the text as is, "2"
                                // upper-cases it, "3" keeps it as is in bold, and any other value
                                // upper-cases it in bold.
                                string str2 = ((object)SysObj.GetOption("M_UPPER_CO_REP")).ToString().Trim();
                                if (str2.Equals("1"))
                                    control.Text = SysObj.GetRegInfo().Rows[0]["content"].ToString();
                                else if (str2.Equals("2"))
                                    control.Text = SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                                else if (str2.Equals("3"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[0]["content"].ToString();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                                else
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                            }
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblten_cty2") || str1.ToLower().Equals("lblten_cty2"))
                        {
                            // This is the same scheme as lblten_cty, but it reads registration row
                            // 2 instead of row 0.
                            control.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                            if (SysObj.GetRegInfo() != null && ((object)SysObj.GetRegInfo().Rows[12]["content"]).ToString().ToUpper().Equals("TRUE"))
                            {
                                string str2 = ((object)SysObj.GetOption("M_UPPER_CO_REP")).ToString().Trim();
                                if (str2.Equals("1"))
                                    control.Text = SysObj.GetRegInfo().Rows[2]["content"].ToString();
                                else if (str2.Equals("2"))
                                    control.Text = SysObj.GetRegInfo().Rows[2]["content"].ToString().ToUpper();
                                else if (str2.Equals("3"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[2]["content"].ToString();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                                else
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[2]["content"].ToString().ToUpper();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                            }
                        }
                        else if (control.Name.Trim().ToLower().Equals("lbldia_chi") || str1.ToLower().Equals("lbldia_chi"))
                        {
                            // Address label. It shows a fixed contact notice unless registered,
                            // then uses row 4 styled by M_UPPER_ADD_REP. Here "1" and "2" force
                            // Regular style, while "3" and other values force Bold.
                            control.Text = "LIÊN HỆ VỚI CONTOSO ĐỂ BIẾT THÊM CHI TIẾT";
                            if (SysObj.GetRegInfo() != null && ((object)SysObj.GetRegInfo().Rows[12]["content"]).ToString().ToUpper().Equals("TRUE"))
                            {
                                // Unlike the company-name labels, these branches always set the
                                // style explicitly, so any bold from the layout is removed for "1"
                                // and "2".
                                string str2 = ((object)SysObj.GetOption("M_UPPER_ADD_REP")).ToString().Trim();
                                if (str2.Equals("1"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[4]["content"].ToString();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Regular);
                                }
                                else if (str2.Equals("2"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[4]["content"].ToString().ToUpper();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Regular);
                                }
                                else if (str2.Equals("3"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[4]["content"].ToString();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                                else
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[4]["content"].ToString().ToUpper();
                                    control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                            }
                            // Remembered so that MoveMST can place the tax code under it.
                            tmpLabel = control;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lbldia_chi2") || str1.ToLower().Equals("lbldia_chi2"))
                        {
                            control.Text = "LIÊN HỆ VỚI CONTOSO ĐỂ BIẾT THÊM CHI TIẾT";
                            if (SysObj.GetRegInfo() != null && ((object)SysObj.GetRegInfo().Rows[12]["content"]).ToString().ToUpper().Equals("TRUE"))
                            {
                                string str2 = ((object)SysObj.GetOption("M_UPPER_ADD_REP")).ToString().Trim();
                                if (str2.Equals("1"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[6]["content"].ToString();
                                    // For the second address label, registration row 6 is used.
                                    // The font style is left untouched when lang, trimmed and
                                    // lower-cased, equals "việt - anh".
                                    if (!lang.ToLower().Trim().Equals("việt - anh"))
                                        control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Regular);
                                }
                                else if (str2.Equals("2"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[6]["content"].ToString().ToUpper();
                                    if (!lang.ToLower().Trim().Equals("việt - anh"))
                                        control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Regular);
                                }
                                else if (str2.Equals("3"))
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[6]["content"].ToString();
                                    if (!lang.ToLower().Trim().Equals("việt - anh"))
                                        control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                                else
                                {
                                    control.Text = SysObj.GetRegInfo().Rows[6]["content"].ToString().ToUpper();
                                    if (!lang.ToLower().Trim().Equals("việt - anh"))
                                        control.Font = new System.Drawing.Font(control.Font.Name, control.Font.Size, FontStyle.Bold);
                                }
                            }
                            // Held as the second address label, which MoveMST prefers over the
                            // first when both are present at this level.
                            tmpMST_NH = control;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblmst") || str1.ToLower().Equals("lblmst"))
                        {
                            // A null option gives an empty text. A DBNull option also ends up
                            // empty, because its ToString is empty.
                            control.Text = SysObj.GetOption("M_MA_THUE") == null ? "" : ((object)SysObj.GetOption("M_MA_THUE")).ToString();
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblma_thue") || str1.ToLower().Equals("lblma_thue"))
                        {
                            // The first tax label gets a local-language prefix. It is hidden when
                            // M_MA_THUE_CK is "0", and MoveMST then leaves it in place.
                            control.Text = "Mã số thuế: " + (SysObj.GetOption("M_MA_THUE") == null ? "" : ((object)SysObj.GetOption("M_MA_THUE")).ToString());
                            object option = SysObj.GetOption("M_MA_THUE_CK");
                            if (option != null && option.ToString().Trim().Equals("0"))
                                control.Visible = false;
                            // Kept for MoveMST even when hidden. MoveMST checks the visibility of
                            // the label it chooses.
                            tmpMST = control;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblma_thue2") || str1.ToLower().Equals("lblma_thue2"))
                        {
                            // The second-language tax label is given an English prefix and the
                            // same hide rule.
                            control.Text = "Tax code: " + (SysObj.GetOption("M_MA_THUE") == null ? "" : ((object)SysObj.GetOption("M_MA_THUE")).ToString());
                            object option = SysObj.GetOption("M_MA_THUE_CK");
                            if (option != null && option.ToString().Trim().Equals("0"))
                                control.Visible = false;
                            // When both tax labels exist at this level, MoveMST stacks the second
                            // one under the first.
                            tmpMST2 = control;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblcuc_thue") || str1.ToLower().Equals("lblcuc_thue"))
                            control.Text = SysObj.GetOption("M_CUC_THUE") == null ? "" : ((object)SysObj.GetOption("M_CUC_THUE")).ToString().ToUpper();
                        else if (control.Name.Trim().ToLower().Equals("lbltk") || str1.ToLower().Equals("lbltk"))
                            control.Text = SysObj.GetOption("M_TK_NH") == null ? "" : ((object)SysObj.GetOption("M_TK_NH")).ToString();
                        else if (control.Name.Trim().ToLower().Equals("lbldien_thoai") || str1.ToLower().Equals("lbldien_thoai"))
                        {
                            control.Text = SysObj.GetOption("M_PHONE") == null ? "" : ((object)SysObj.GetOption("M_PHONE")).ToString();
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblnh") || str1.ToLower().Equals("lblnh"))
                        {
                            control.Text = SysObj.GetOption("M_NH") == null ? "" : ((object)SysObj.GetOption("M_NH")).ToString();
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblweb") || str1.ToLower().Equals("lblweb"))
                        {
                            control.Text = SysObj.GetOption("M_WEB") == null ? "" : ((object)SysObj.GetOption("M_WEB")).ToString();
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblemail") || str1.ToLower().Equals("lblemail"))
                        {
                            control.Text = SysObj.GetOption("M_EMAIL") == null ? "" : ((object)SysObj.GetOption("M_EMAIL")).ToString();
                        }
                        else if (control.Text.Contains("lblten_goi_gd"))
                        {
                            // These two branches look at the control's Text, not its name. The
                            // placeholder word inside the text is replaced in place, so
                            // "lblten_goi_gd" inside a longer caption becomes the M_TEN_GOI_GD
                            // value.
                            control.Text = control.Text.Replace("lblten_goi_gd", ((object)SysObj.GetOption("M_TEN_GOI_GD")).ToString());
                        }
                        else if (control.Text.Contains("lblten_goi_ktt"))
                        {
                            control.Text = control.Text.Replace("lblten_goi_ktt", ((object)SysObj.GetOption("M_TEN_GOI_KTT")).ToString());
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblpageinfo") || str1.ToLower().Equals("lblpageinfo"))
                        {
                            // The design-time text is cleared and filled per page at print time by
                            // the handler.
                            control.Text = "";
                            XRControl xrControl = control;
                            // The option is read inside the handler on each page, so a change to
                            // M_PAGE_F_REP shows on the next render without reprocessing the
                            // layout.
                            if ((object)onPageNumber1 == null)
                                onPageNumber1 = (PrintOnPageEventHandler)((sender, e) =>
                                {
                                    string str2 = "";
                                    // "1" gives the page only, "2" adds today's date as
                                    // dd-MM-yyyy, and "3" adds the time as HH:mm:ss. Any other
                                    // value blanks the label. PageIndex is zero-based, so index 2
                                    // prints as 3.
                                    string str3 = ((object)SysObj.GetOption("M_PAGE_F_REP")).ToString().Trim();
                                    if (str3.Equals("1"))
                                        str2 = "Trang: " + (e.PageIndex + 1).ToString();
                                    else if (str3.Equals("2"))
                                        str2 = "Trang: " + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                                    else if (str3.Equals("3"))
                                        str2 = "Trang: " + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy") + ", " + DateTime.Now.ToString("HH:mm:ss");
                                    (sender as XRLabel).Text = str2;
                                });
                            XRControl fn = xrControl;
                            // Subscribing again on a later run adds a second handler. Both set the
                            // same text, so the output is unchanged.
                            fn.PrintOnPage += (PrintOnPageEventHandler)onPageNumber1;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblpageinfo2") || str1.ToLower().Equals("lblpageinfo2"))
                        {
                            // This is the English variant of the page label with the same three
                            // option values. SetControlsTranslate renames lblpageinfo to this
                            // name.
                            control.Text = "";
                            XRControl xrControl = control;
                            if ((object)onPageNumber2 == null)
                                onPageNumber2 = (PrintOnPageEventHandler)((sender, e) =>
                                {
                                    string str2 = "";
                                    string str3 = ((object)SysObj.GetOption("M_PAGE_F_REP")).ToString().Trim();
                                    if (str3.Equals("1"))
                                        str2 = "Page: " + (e.PageIndex + 1).ToString();
                                    else if (str3.Equals("2"))
                                        str2 = "Page: " + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                                    else if (str3.Equals("3"))
                                        str2 = "Page: " + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy") + ", " + DateTime.Now.ToString("HH:mm:ss");
                                    (sender as XRLabel).Text = str2;
                                });
                            XRControl fp = xrControl;
                            fp.PrintOnPage += (PrintOnPageEventHandler)onPageNumber2;
                        }
                        else if (control.Name.Trim().ToLower().Equals("lblpageinfo3") || str1.ToLower().Equals("lblpageinfo3"))
                        {
                            // The bilingual page label is handled only when it is rich text. Any
                            // other control type with this name is left unchanged.
                            if (control.GetType().Equals(typeof(XRRichText)))
                            {
                                // The configured general font is applied here even for special
                                // cases, because this branch bypasses the rich-text handling
                                // above. A missing or invalid size skips it.
                                float result = -1f;
                                if (arrFontName.Length > 1)
                                    float.TryParse(arrFontName[1], out result);
                                control.Text = "";
                                if ((double)result > 0.0)
                                    control.Font = new System.Drawing.Font(arrFontName[0], result, control.Font.Style);
                                XRControl fr = control;
                                if ((object)onPageNumber3 == null)
                                    onPageNumber3 = (PrintOnPageEventHandler)((sender, e) =>
                                    {
                                        string str2 = "";
                                        string str3 = ((object)SysObj.GetOption("M_PAGE_F_REP")).ToString().Trim();
                                        // The bilingual label is written as HTML through the Html
                                        // property, with a bold local word and an italic English
                                        // word. The option values are the same as for the plain
                                        // page labels.
                                        if (str3.Equals("1"))
                                            str2 = "<div style=\"font-size:15px\"><b>Trang</b><i> / Page:</i>" + (e.PageIndex + 1).ToString() + "</div>";
                                        else if (str3.Equals("2"))
                                            str2 = "<div style=\"font-size:15px\"><b>Trang</b><i> / Page:</i>" + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy") + "</div>";
                                        else if (str3.Equals("3"))
                                            str2 = "<div style=\"font-size:15px\"><b>Trang</b><i> / Page:</i>" + (e.PageIndex + 1).ToString() + ", " + DateTime.Now.Date.ToString("dd-MM-yyyy") + ", " + DateTime.Now.ToString("HH:mm:ss") + "</div>";
                                        (sender as XRRichText).Html = str2;
                                    });
                                XRControl xrControl = fr;
                                xrControl.PrintOnPage += (PrintOnPageEventHandler)onPageNumber3;
                            }
                        }
                        else
                        {
                            // The [M_MA_NT0] token inside any remaining control's text is replaced
                            // with the option value, for example "Amount ([M_MA_NT0])".
                            if (control.Text.Contains("[M_MA_NT0]"))
                                control.Text = control.Text.Replace("[M_MA_NT0]", ((object)SysObj.GetOption("M_MA_NT0")).ToString());
                            // Only labels and table cells have their bound and summary formats
                            // rewritten. Check boxes and rich text stop here.
                            if (control.GetType().Equals(typeof(XRLabel)))
                            {
                                XRLabel xrLabel = control as XRLabel;
                                if (control.DataBindings["Text"] != null)
                                {
                                    // The format codes N0, N1, P0, P1, Q and R act as markers for
                                    // the amount, foreign amount, price, foreign price, quantity
                                    // and rate pattern options. N0 is matched by Contains, the
                                    // others by exact equality.
                                    if (control.DataBindings["Text"].FormatString.Contains("N0"))
                                    {
                                        // With M_KIEU_SO_AM "2" a negative section like "-#,##0"
                                        // is rewritten in brackets. For example "#,##0;-#,##0"
                                        // becomes "#,##0;(#,##0)". Only a second section that
                                        // starts with "-" is changed.
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        // I0 appends ";#" as a further section. With a two-section
                                        // pattern, "{0:#,##0;(#,##0);#}" makes '#' the zero
                                        // section, so a zero value prints as empty.
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("N1"))
                                    {
                                        // Same steps as N0, using the foreign-currency amount
                                        // pattern M_IP_TIEN_NT.
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("P0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("P1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("Q"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_SL")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("R"))
                                    {
                                        // The exchange-rate pattern gets no bracket rewriting.
                                        // Only the I0 ";#" suffix applies.
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + ((object)SysObj.GetOption("M_IP_TY_GIA")).ToString() + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + SysObj.GetOption("M_IP_TY_GIA") + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Contains("x"))
                                    {
                                        // A format containing "x" is treated as a date pattern.
                                        // DataMember must hold "table.column", as in "ct.ngay_ct"
                                        // giving table "ct" and column "ngay_ct". Without a dot,
                                        // index 1 throws.
                                        string dataMember = control.DataBindings["Text"].DataMember;
                                        string str2 = dataMember.Split('.')[0];
                                        string str3 = dataMember.Split('.')[1];
                                        // The generated script returns early when the first row's
                                        // value is DBNull. Otherwise it uses the current row's
                                        // column value, falls back to the first row of the table
                                        // when that is null, and formats it through
                                        // SmLib.SysFunc.GetDateString with the original format
                                        // string.
                                        string str4 = "private void " + control.Name + "_BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e) {\r\n" + " if((((XRLabel)sender).RootReport.DataSource as System.Data.DataSet).Tables[\"" + str2 + "\"].Rows[0][\"" + str3 + "\"] == DBNull.Value)\r\n" + "   return;\r\n" + "   DateTime currentDateTime= new DateTime();\r\n" + "   if(GetCurrentColumnValue(\"" + str3 + "\") == null)\r\n" + "     currentDateTime = Convert.ToDateTime((((XRLabel)sender).RootReport.DataSource as System.Data.DataSet).Tables[\"" + str2 + "\"].Rows[0][\"" + str3 + "\"]);\r\n" + "   else \r\n" + "     currentDateTime = Convert.ToDateTime(GetCurrentColumnValue(\"" + str3 + "\"));\r\n" + "  ((XRLabel)sender).Text = SmLib.SysFunc.GetDateString(currentDateTime,\"" + control.DataBindings["Text"].FormatString + "\");\r\n" + "}";
                                        // The Contains check stops the same method text from being
                                        // appended twice when a layout is processed again. Two
                                        // controls with the same name but different sources would
                                        // still give two methods with one name.
                                        if (!control.RootReport.ScriptsSource.Contains(str4))
                                            control.RootReport.ScriptsSource += str4;
                                        // The script name is tied to the control name, so the
                                        // control must keep that name for the binding to resolve.
                                        control.Scripts.OnBeforePrint = control.Name + "_BeforePrint";
                                    }
                                }
                                // Summaries are rewritten with the same code-to-option mapping as
                                // bindings. Here N0 is matched by exact equality.
                                if (xrLabel.Summary != null)
                                {
                                    if (xrLabel.Summary.FormatString.Equals("N0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrLabel.Summary.FormatString.Equals("N1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrLabel.Summary.FormatString.Equals("P0")) {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrLabel.Summary.FormatString.Equals("P1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrLabel.Summary.FormatString.Equals("Q"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_SL")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrLabel.Summary.FormatString.Equals("R"))
                                    {
                                        if (flag4)
                                            xrLabel.Summary.FormatString = "{0:" + ((object)SysObj.GetOption("M_IP_TY_GIA")).ToString() + ";#}";
                                        else
                                            xrLabel.Summary.FormatString = "{0:" + SysObj.GetOption("M_IP_TY_GIA") + "}";
                                    }
                                }
                            }
                            else if (control.GetType().Equals(typeof(XRTableCell)))
                            {
                                // Table cells follow the same format rewriting as labels. The date
                                // script below casts the sender to XRTableCell and has no early
                                // DBNull return.
                                XRTableCell xrTableCell = control as XRTableCell;
                                if (control.DataBindings["Text"] != null)
                                {
                                    if (control.DataBindings["Text"].FormatString.Contains("N0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("N1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("P0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("P1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("Q"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_SL")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + option + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + option + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Equals("R"))
                                    {
                                        if (flag4)
                                            control.DataBindings["Text"].FormatString = "{0:" + ((object)SysObj.GetOption("M_IP_TY_GIA")).ToString() + ";#}";
                                        else
                                            control.DataBindings["Text"].FormatString = "{0:" + SysObj.GetOption("M_IP_TY_GIA") + "}";
                                    }
                                    else if (control.DataBindings["Text"].FormatString.Contains("x"))
                                    {
                                        string dataMember = control.DataBindings["Text"].DataMember;
                                        string str2 = dataMember.Split('.')[0];
                                        string str3 = dataMember.Split('.')[1];
                                        // For cells, a DBNull in the first row is passed to
                                        // Convert.ToDateTime only when the current column value is
                                        // null.
                                        string str4 = "private void " + control.Name + "_BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e) {\r\n" + " DateTime currentDateTime= new DateTime();\r\n" + "   if(GetCurrentColumnValue(\"" + str3 + "\") == null)\r\n" + "     currentDateTime = Convert.ToDateTime((((XRTableCell)sender).RootReport.DataSource as System.Data.DataSet).Tables[\"" + str2 + "\"].Rows[0][\"" + str3 + "\"]);\r\n" + "   else \r\n" + "     currentDateTime = Convert.ToDateTime(GetCurrentColumnValue(\"" + str3 + "\"));\r\n" + "  ((XRTableCell)sender).Text = SmLib.SysFunc.GetDateString(currentDateTime,\"" + control.DataBindings["Text"].FormatString + "\");\r\n" + "}";
                                        if (!control.RootReport.ScriptsSource.Contains(str4))
                                            control.RootReport.ScriptsSource += str4;
                                        control.Scripts.OnBeforePrint = control.Name + "_BeforePrint";
                                    }
                                }
                                // Cell summaries use the same mapping and I0 suffix as label
                                // summaries.
                                if (xrTableCell.Summary != null)
                                {
                                    if (xrTableCell.Summary.FormatString.Equals("N0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrTableCell.Summary.FormatString.Equals("N1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_TIEN_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrTableCell.Summary.FormatString.Equals("P0"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrTableCell.Summary.FormatString.Equals("P1"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_GIA_NT")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrTableCell.Summary.FormatString.Equals("Q"))
                                    {
                                        string option = ((object)SysObj.GetOption("M_IP_SL")).ToString();
                                        if (((object)SysObj.GetOption("M_KIEU_SO_AM")).ToString().Equals("2"))
                                        {
                                            string[] strArray = option.Split(';');
                                            if (strArray.Length > 1)
                                            {
                                                if (strArray[1].StartsWith("-"))
                                                    strArray[1] = "(" + strArray[1].Substring(1).Trim() + ")";
                                            }
                                            option = string.Join(";", strArray);
                                        }
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + option + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + option + "}";
                                    }
                                    else if (xrTableCell.Summary.FormatString.Equals("R"))
                                    {
                                        if (flag4)
                                            xrTableCell.Summary.FormatString = "{0:" + ((object)SysObj.GetOption("M_IP_TY_GIA")).ToString() + ";#}";
                                        else
                                            xrTableCell.Summary.FormatString = "{0:" + SysObj.GetOption("M_IP_TY_GIA") + "}";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The title takes titleReport upper-cased. Its font comes from M_RTFONT,
                        // or Arial at the current size when that option is DBNull and NF is not
                        // set.
                        if (control.Name.Trim().ToLower().Equals("lbltitle") || str1.ToLower().Equals("lbltitle"))
                        {
                            control.Text = titleReport.ToUpper();
                            // An invalid or missing title size leaves the designer font as is.
                            if (((object)SysObj.GetOption("M_RTFONT")).Equals((object)DBNull.Value))
                            {
                                if (!flag1)
                                    control.Font = new System.Drawing.Font("Arial", control.Font.Size, control.Font.Style);
                            }
                            else if (arrTFont.Length > 1)
                            {
                                float result = -1f;
                                float.TryParse(arrTFont[1], out result);
                                if ((double)result > 0.0)
                                    control.Font = new System.Drawing.Font(arrTFont[0], result, control.Font.Style);
                            }
                        }
                        else
                        {
                            // Signature labels use M_RSFONT under the same rules as the title
                            // font.
                            if (((object)SysObj.GetOption("M_RSFONT")).Equals((object)DBNull.Value))
                            {
                                if (!flag1)
                                    control.Font = new System.Drawing.Font("Arial", control.Font.Size, control.Font.Style);
                            }
                            else if (arrSFont.Length > 1)
                            {
                                float result = -1f;
                                float.TryParse(arrSFont[1], out result);
                                if ((double)result > 0.0)
                                    control.Font = new System.Drawing.Font(arrSFont[0], result, control.Font.Style);
                            }
                            // Each signature label is filled from its own option, and a null
                            // option gives empty text.
                            if (control.Name.Trim().ToLower().Equals("lblten_ktt") || str1.ToLower().Equals("lblten_ktt"))
                            {
                                control.Text = SysObj.GetOption("M_TEN_KTT") == null ? "" : ((object)SysObj.GetOption("M_TEN_KTT")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_ktt2") || str1.ToLower().Equals("lblten_ktt2"))
                            {
                                control.Text = SysObj.GetOption("M_TEN_KTT2") == null ? "" : ((object)SysObj.GetOption("M_TEN_KTT2")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_gd") || str1.ToLower().Equals("lblten_gd"))
                            {
                                control.Text = SysObj.GetOption("M_TEN_GD") == null ? "" : ((object)SysObj.GetOption("M_TEN_GD")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_gd2") || str1.ToLower().Equals("lblten_gd2"))
                            {
                                control.Text = SysObj.GetOption("M_TEN_GD2") == null ? "" : ((object)SysObj.GetOption("M_TEN_GD2")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_thu_kho") || str1.ToLower().Equals("lblten_thu_kho"))
                            {
                                control.Text = SysObj.GetOption("M_THU_KHO") == null ? "" : ((object)SysObj.GetOption("M_THU_KHO")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_thu_kho2") || str1.ToLower().Equals("lblten_thu_kho2"))
                            {
                                control.Text = SysObj.GetOption("M_THU_KHO2") == null ? "" : ((object)SysObj.GetOption("M_THU_KHO2")).ToString();
                            }
                            else if (control.Name.Trim().ToLower().Equals("lblten_thu_quy") || str1.ToLower().Equals("lblten_thu_quy"))
                            {
                                control.Text = SysObj.GetOption("M_THU_QUY") == null ? "" : ((object)SysObj.GetOption("M_THU_QUY")).ToString();
                            }
                            else
                            {
                                // Other special names that reach this point get only the font
                                // change.
                                if (!control.Name.Trim().ToLower().Equals("lblten_thu_quy2") && !str1.ToLower().Equals("lblten_thu_quy2"))
                                    continue;
                                control.Text = SysObj.GetOption("M_THU_QUY2") == null ? "" : ((object)SysObj.GetOption("M_THU_QUY2")).ToString();
                            }
                        }
                    }
                }
                else if (control.GetType().Equals(typeof(XRPivotGrid)))
                {
                    // When M_RFONTNAME has a valid size, every pivot appearance uses its face and
                    // size. The cells get 2,2,0,0 padding through a new cell style.
                    float result = -1f;
                    // A positive size from M_RFONTNAME is required before any pivot fonts change.
                    // The cell style with padding is assigned regardless.
                    if (arrFontName.Length > 1)
                        float.TryParse(arrFontName[1], out result);
                    XRPivotGrid xrPivotGrid = control as XRPivotGrid;
                    // A new XRControlStyle replaces any cell style set in the designer.
                    XRControlStyle xrControlStyle = new XRControlStyle();
                    xrControlStyle.Padding = new PaddingInfo(2, 2, 0, 0);
                    xrPivotGrid.Styles.CellStyle = (XRControlStyle)xrControlStyle;
                    if ((double)result > 0.0)
                    {
                        xrPivotGrid.Appearance.Cell.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.Cell.Font.Style);
                        xrPivotGrid.Appearance.FieldHeader.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.FieldHeader.Font.Style);
                        xrPivotGrid.Appearance.CustomTotalCell.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.CustomTotalCell.Font.Style);
                        xrPivotGrid.Appearance.FieldValue.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.FieldValue.Font.Style);
                        xrPivotGrid.Appearance.FieldValueGrandTotal.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.FieldValueGrandTotal.Font.Style);
                        xrPivotGrid.Appearance.FieldValueTotal.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.FieldValueTotal.Font.Style);
                        xrPivotGrid.Appearance.FilterSeparator.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.FilterSeparator.Font.Style);
                        xrPivotGrid.Appearance.GrandTotalCell.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.GrandTotalCell.Font.Style);
                        xrPivotGrid.Appearance.HeaderGroupLine.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.HeaderGroupLine.Font.Style);
                        xrPivotGrid.Appearance.Lines.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.Lines.Font.Style);
                        xrPivotGrid.Appearance.TotalCell.Font = new System.Drawing.Font(arrFontName[0], result, xrPivotGrid.Appearance.TotalCell.Font.Style);
                    }
                }
            }
            // Only the top call of a report, with a report table and a non-blank refReport,
            // processes sub-reports. refReport lists report names separated by '|', as in
            // "rptA|rptB".
            if (dtReport != null && isFirst != false && !string.IsNullOrEmpty(refReport.Trim()))
            {
                // One try covers the whole loop, so an exception on one sub-report logs it and
                // skips the rest of the list.
                try
                {
                    // The mau and lan values come from this template's folder names, so
                    // sub-reports are looked up among rows of the same currency and language
                    // folder.
                    string mau = ReportLib.GetMau(filePath);
                    string lan = ReportLib.GetLan(filePath);
                    foreach (string obj in refReport.Split('|'))
                    {
                        // The values are placed into a DataTable.Select filter with LIKE, so
                        // wildcard characters in them act as patterns. Only the first match is
                        // used.
                        DataRow[] dataRowArray = dtReport.Select(" mau LIKE '" + mau + "' AND lan LIKE '" + lan + "' AND [report] LIKE '" + obj + "'");
                        if (((IEnumerable<DataRow>)dataRowArray).Count<DataRow>() > 0)
                        {
                            // The template path is resolved from the row, and GetTemplateBC then
                            // refreshes that file from the database copy when the stored hash
                            // differs.
                            string templateReport = ReportManager.GetPathTemplateReport(dataRowArray[0]);
                            ReportLib.GetTemplateBC(SysObj, dataRowArray[0]["id"].ToString(), templateReport);
                            if (File.Exists(templateReport))
                            {
                                XtraReport xtraReport = new XtraReport();
                                // A missing file after the refresh silently skips this sub-report.
                                xtraReport.LoadLayout(templateReport);
                                // isFirst is true again, so the sub-report's own refreport list is
                                // processed in the same way.
                                ReportLib.SetControlsFontFamily((object)xtraReport, dataRowArray[0]["title"].ToString(), SysObj, dataRowArray[0]["refreport"].ToString(), templateReport, dtReport, true, lang);
                                // Attributes are reset to Normal so that a read-only template can
                                // be overwritten by SaveLayout.
                                File.SetAttributes(templateReport, FileAttributes.Normal);
                                xtraReport.SaveLayout(templateReport);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged through ErrorLog instead of being raised, so the caller's
                    // report still prints.
                    ErrorLog.CatchMessage(ex);
                }
            }
            // This runs at every recursion level with that level's remembered controls, and does
            // nothing where none were found.
            ReportLib.MoveMST(tmpLabel, tmpMST_NH, tmpMST, tmpMST2);
        }

        /// <summary>
        /// The tax label is placed right below the address label. The second variants of each are
        /// preferred when they are present.
        /// </summary>
        private static void MoveMST(
          XRControl lbldia_chi,
          XRControl lbldia_chi2,
          XRControl lblma_thue,
          XRControl lblma_thue2)
        {
            // If both tax labels exist, lblma_thue2 is the one checked for visibility below.
            XRControl xrControl1 = lblma_thue;
            if (lblma_thue2 != null)
                xrControl1 = lblma_thue2;
            if (xrControl1 == null)
                return;
            // The second address label, when present, is the anchor.
            XRControl xrControl2 = lbldia_chi;
            if (lbldia_chi2 != null)
                xrControl2 = lbldia_chi2;
            // Nothing moves without an anchor, or when the chosen tax label is hidden by
            // M_MA_THUE_CK.
            if (xrControl2 == null || !xrControl1.Visible)
                return;
            // Labels move only when M_RPT_MOVE_MST is blank or "1". This reads the
            // application-wide StartupBase.SysObj, not the SysObject passed to
            // SetControlsFontFamily.
            string s = ((object)StartupBase.SysObj.GetOption("M_RPT_MOVE_MST")).ToString().Trim();
            if (!(s == "") && !(s == "1"))
                return;
            // With one tax label, it goes under the anchor. An anchor at Top 40 with Height 20
            // puts it at Top 60, left-aligned with the anchor.
            if (lblma_thue == null || lblma_thue2 == null)
            {
                xrControl1.LeftF = xrControl2.LeftF;
                xrControl1.TopF = xrControl2.TopF + xrControl2.HeightF;
                xrControl1.TextAlignment = TextAlignment.MiddleLeft;
            }
            else
            {
                // With both tax labels, the first goes under the anchor and the second under the
                // first. With the numbers above and a first height of 18, they sit at Top 60 and
                // 78.
                lblma_thue.LeftF = xrControl2.LeftF;
                lblma_thue.TopF = xrControl2.TopF + xrControl2.HeightF;
                lblma_thue.TextAlignment = TextAlignment.MiddleLeft;
                lblma_thue2.LeftF = lblma_thue.LeftF;
                lblma_thue2.TopF = lblma_thue.TopF + lblma_thue.HeightF;
                lblma_thue2.TextAlignment = TextAlignment.MiddleLeft;
            }
        }

        /// <summary>
        /// The currency folder is read from the path. It is the third segment from the end when
        /// split on '\\', so "…\\NT\\V\\a.repx" gives "NT".
        /// </summary>
        public static string GetMau(string filePath)
        {
            string[] strArray = filePath.Split('\\');
            // A path with fewer than three segments throws IndexOutOfRangeException here.
            string str = strArray[strArray.Length - 3];
            if (str != null)
            {
                switch (str)
                {
                    case "VND":
                        return "VND";
                    case "NT":
                        return "Ngoại tệ";
                }
            }
            // Folder names other than the two mapped ones are returned unchanged and used as the
            // mau filter value.
            return strArray[strArray.Length - 3];
        }

        /// <summary>
        /// The language folder is the segment just before the file name, so "…\\NT\\V\\a.repx"
        /// gives "V".
        /// </summary>
        public static string GetLan(string filePath)
        {
            string[] strArray = filePath.Split('\\');
            string str = strArray[strArray.Length - 2];
            if (str != null)
            {
                switch (str)
                {
                    case "B":
                        // This value keeps a leading space. LIKE compares it as written, so the
                        // dtReport lan value must match it.
                        return " Việt - Anh";
                    case "E":
                        return "Anh";
                    case "V":
                        return "Việt";
                }
            }
            return strArray[strArray.Length - 2];
        }

        /// <summary>
        /// Passes through the value of ReportManager.GetMode.
        /// </summary>
        public static bool IsSetMode()
        {
            return ReportManager.GetMode() ? true : false;
        }

        /// <summary>
        /// Rewrites a layout for its second language. Control captions and quoted literals in
        /// calculated fields are looked up in dsLANG by caption and replaced with ecaption.
        /// Captions with no match are appended to dsExport.Tables[0], which must have at least
        /// three columns. Name-bound labels are renamed to their "2" variants, which
        /// SetControlsFontFamily then handles.
        /// </summary>
        public static void SetControlsTranslate(
          object parent_control,
          DataSet dsExport,
          string filename,
          DataTable dsLANG,
          string languagePair,
          Encoding encoding)
        {
            // Calculated fields exist only on the report root, so this runs once at the top level.
            // The check compares the full type name exactly.
            if (parent_control.GetType().FullName.Equals("DevExpress.XtraReports.UI.XtraReport"))
            {
                XtraReport xrReport = parent_control as XtraReport;
                // Only expressions containing a single quote are touched, because the translatable
                // text sits inside string literals.
                foreach (CalculatedField calculatedField in xrReport.CalculatedFields)
                {
                    string strExpress = calculatedField.Expression;
                    if (strExpress.Contains("'"))
                    {
                        string[] arrExpressTrans = strExpress.Split('\'');
                        // Splitting on the quote character alternates segments outside and inside
                        // quotes. The quoted literals sit at the odd indexes, also when the
                        // expression starts with a quote, so only they are looked up.
                        for (int i = 1; i < arrExpressTrans.Length; i += 2)
                        {
                            string strImportKey = string.Empty;
                            string exportKey = string.Empty;
                            // The lookup ignores case and outer spaces on both sides, so a literal
                            // "Total" matches the caption "TOTAL ".
                            EnumerableRowCollection<DataRow> source1 = (EnumerableRowCollection<DataRow>)dsLANG.AsEnumerable().Where<DataRow>((Func<DataRow, bool>)(c => c.Field<string>("caption").ToLower().Trim() == arrExpressTrans[i].ToLower().Trim()));
                            // A literal written all in capitals gets the translation in capitals.
                            // An unmatched literal is logged three times into dsExport and kept as
                            // it is.
                            if (source1.Count<DataRow>() > 0)
                                exportKey = !(arrExpressTrans[i] == arrExpressTrans[i].ToUpper()) ? source1.First<DataRow>()["ecaption"].ToString() : source1.First<DataRow>()["ecaption"].ToString().ToUpper();
                            else
                                dsExport.Tables[0].Rows.Add((object[])new string[3]
                                {
                  arrExpressTrans[i],
                  arrExpressTrans[i],
                  arrExpressTrans[i]
                                });
                            // exportKey is filled only by a match. Otherwise the original segment
                            // is kept.
                            arrExpressTrans[i] = !string.IsNullOrEmpty(exportKey) ? exportKey : (!string.IsNullOrEmpty(strImportKey) ? strImportKey : arrExpressTrans[i]);
                        }
                        // Joining on the quote rebuilds the expression with the same quoting and
                        // only the literals changed.
                        calculatedField.Expression = string.Join("'", arrExpressTrans);
                    }
                }
            }
            // Children are visited first, depth-first, as in SetControlsFontFamily.
            foreach (XRControl control1 in ((XRControl)parent_control).Controls)
            {
                if (control1.Controls.Count > 0)
                    ReportLib.SetControlsTranslate((object)control1, dsExport, filename, dsLANG, languagePair, encoding);
                // Rich text and other control types are not translated.
                if (control1.GetType().Equals(typeof(XRLabel)) || control1.GetType().Equals(typeof(XRTableCell)) || control1.GetType().Equals(typeof(XRCheckBox)))
                {
                    // Renaming makes SetControlsFontFamily treat these controls as the second
                    // company, address and page labels. Renamed controls skip the text and binding
                    // rewrite below.
                    if (control1.Name == "lblten_cty")
                        control1.Name = "lblten_cty2";
                    else if (control1.Name == "lbldia_chi")
                        control1.Name = "lbldia_chi2";
                    else if (control1.Name == "lblpageinfo")
                        control1.Name = "lblpageinfo2";
                    else
                    {
                        // Empty text and designer defaults that contain "label" or "tablecell" are
                        // skipped, but their bindings are still rewritten.
                        if (!string.IsNullOrEmpty(control1.Text.Trim()) && !control1.Text.ToLower().Contains("label") && !control1.Text.ToLower().Contains("tablecell"))
                        {
                            string strImportKey = string.Empty;
                            string exportKey = string.Empty;
                            // Unlike the calculated-field lookup, this compares the stored caption
                            // as it is against the upper-cased text. Captions in dsLANG therefore
                            // match here only when stored in upper case.
                            EnumerableRowCollection<DataRow> source1 = (EnumerableRowCollection<DataRow>)dsLANG.AsEnumerable().Where<DataRow>((Func<DataRow, bool>)(c => c.Field<string>("caption").Trim() == control1.Text.ToUpper().Trim()));
                            // The translation is upper-cased when the original text was all
                            // capitals. Unknown texts are logged with an empty third column and
                            // keep their trimmed text.
                            if (source1.Count<DataRow>() > 0)
                                exportKey = !(control1.Text == control1.Text.ToUpper()) ? source1.First<DataRow>()["ecaption"].ToString() : source1.First<DataRow>()["ecaption"].ToString().ToUpper();
                            else
                                dsExport.Tables[0].Rows.Add((object[])new string[3]
                                {
                  control1.Text.Trim(),
                  control1.Text.Trim(),
                  strImportKey
                                });
                            // The final text is always trimmed, even when no translation is found.
                            control1.Text = !string.IsNullOrEmpty(exportKey) ? exportKey : (!string.IsNullOrEmpty(strImportKey) ? strImportKey : control1.Text.Trim());
                        }
                        // Every binding is copied into a new array, then all are cleared and
                        // re-added. Bindings can't be edited in place, so this is how a changed
                        // DataMember is applied.
                        XRBinding[] xrBindingArray = new XRBinding[control1.DataBindings.Count];
                        for (int index = 0; index < control1.DataBindings.Count; ++index)
                        {
                            XRBinding dataBinding = control1.DataBindings[index];
                            string str4 = dataBinding.DataMember;
                            if (dataBinding.PropertyName.Equals("Text"))
                            {
                                // Only the last segment of a Text binding is checked. "ct.ten_vt"
                                // becomes "ct.ten_vt2", because "ten_vt" starts with "TEN"
                                // ignoring case. Other bindings keep their member.
                                string str5 = dataBinding.DataMember.Split('.')[dataBinding.DataMember.Split('.').Length - 1];
                                if (str5.ToUpper().StartsWith("TEN"))
                                    str4 = dataBinding.DataMember.Trim() + "2";
                            }
                            // Property name, data source and format string are carried over
                            // unchanged.
                            XRBinding xrBinding = new XRBinding(dataBinding.PropertyName, dataBinding.DataSource, str4, dataBinding.FormatString);
                            xrBindingArray[index] = xrBinding;
                        }
                        // Clearing must come before AddRange, or the control would hold both old
                        // and new bindings.
                        control1.DataBindings.Clear();
                        control1.DataBindings.AddRange(xrBindingArray);
                    }
                }
            }
        }

        /// <summary>
        /// lấy chuổi kí tự có index chạy từ 0 đến giá trị bắt được
        /// </summary>
        /// <param name="strInput">chuỗi input</param>
        /// <param name="format">kí tự cần cắt</param>
        /// <returns>chuỗi đã cắt</returns>
        private static string GetPrefix(string strInput, string format)
        {
            // Returns the text before the first occurrence, so ("ab::cd", "::") gives "ab". A
            // missing separator makes IndexOf return -1, and Substring then throws.
            return strInput.Substring(0, strInput.IndexOf(format));
        }

        /// <summary>
        /// lấy chuổi kí tự có index sau của dấu bắt được
        /// </summary>
        /// <param name="strInput">chuỗi input</param>
        /// <param name="format">kí tự cần cắt</param>
        /// <returns>chuỗi đã cắt</returns>
        private static string GetSub(string strInput, string format)
        {
            // Starts just after the separator and takes Length - 2 - index characters. ("ab::cd",
            // "::") starts at 4 with length 2 and gives "cd".
            return strInput.Substring(strInput.IndexOf(format) + format.Length, strInput.Length - 2 - strInput.IndexOf(format));
        }

        /// <summary>
        /// lấy id dmbc cấp 2
        /// </summary>
        /// <param name="sysObj">các thiết lập hệ thống</param>
        /// <param name="parentID">id dmbc mã ngoại tệ...</param>
        /// <param name="report">tên report</param>
        /// <returns>id dmbc</returns>
        public static string GetID(
          SysObject sysObj,
          string parentID,
          string report)
        {
            // The self-join finds the report row with the same mau and lan as the parent row's,
            // with a report name matched by LIKE.
            SqlCommand SQLCommand = new SqlCommand("SELECT a.id FROM dmbc a JOIN dmbc b ON a.mau=b.mau AND a.lan=b.lan WHERE b.id = @id AND a.report LIKE @report");
            // parentID is a string sent as an Int parameter. A non-numeric value fails when the
            // command runs.
            SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)parentID;
            SQLCommand.Parameters.Add("@report", SqlDbType.Char).Value = (object)report;
            object obj = Sql.ExcuteScalar(SQLCommand);
            // No row gives an empty string instead of null.
            return obj != null ? obj.ToString() : string.Empty;
        }

        /// <summary>
        /// tìm chi tiết nội dung thông báo phát hành theo mã hash, có thể mở file in lên
        /// </summary>
        /// <param name="sysObj">các thiết lập hệ thống</param>
        /// <param name="hasCode">hash code</param>
        /// <param name="isShow">có hiện file lên ko</param>
        /// <returns>dòng dữ liệu trong csdl nếu tìm thấy</returns>
        public static DataRow FindInhd(
          SysObject sysObj,
          string hasCode,
          bool isShow)
        {
            DataRow dataRow1 = (DataRow)null;
            try
            {
                // hash_code is matched with LIKE, so '%' or '_' in the argument act as wildcards.
                // Only the first returned row is used.
                SqlCommand SQLCommand = new SqlCommand("select * from ctinhd where hash_code like @hash_code");
                SQLCommand.Parameters.Add("@hash_code", SqlDbType.VarChar, 128).Value = (object)hasCode;
                DataTable table = Sql.ExcuteReader(SQLCommand).Tables[0];
                // No match returns null.
                if (table.Rows.Count != 0)
                {
                    dataRow1 = table.Rows[0];
                    if (isShow)
                    {
                        // print_data must hold a non-null byte array. A DBNull value makes the
                        // cast throw, and the catch below handles it.
                        byte[] buffer = (byte[])dataRow1["print_data"];
                        // The file name under %Temp% is fixed, so each call overwrites the
                        // previous one.
                        string path = Environment.GetEnvironmentVariable("Temp") + "\\tmp.pdf";
                        FileStream fileStream = new FileStream(path, FileMode.Create);
                        fileStream.Write(buffer, 0, buffer.Length);
                        fileStream.Close();
                        Process process = new Process();
                        process.StartInfo.FileName = path;
                        process.Start();
                        // The call blocks until the started process exits, and only then deletes
                        // the temporary file.
                        process.WaitForExit();
                        File.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not raised. A row found before a failure in the
                // display step is still returned.
                MessageBox.Show(ex.Message);
            }
            // Null when nothing was found or the query failed.
            return dataRow1;
        }

        /// <summary>
        /// Get MD5 Hash From File
        /// </summary>
        /// <param name="fileName">đường dẫn file report</param>
        /// <returns>trả về mã hash của file</returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            // The whole file is hashed with MD5 from a read-only stream.
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash((Stream)fileStream);
            fileStream.Close();
            StringBuilder stringBuilder = new StringBuilder();
            // Each byte becomes two lower-case hex digits, so the result is 32 characters.
            // dmbc.hash_code must use this same form for GetTemplateBC to see a match.
            for (int index = 0; index < hash.Length; ++index)
                stringBuilder.Append(hash[index].ToString("x2"));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// create directory
        /// </summary>
        /// <param name="dirInfo">Folder info</param>
        public static void CreateDirectory(DirectoryInfo dirInfo)
        {
            // Recursion climbs to the root first, then creates each missing folder from the top
            // down, so the full chain exists on return.
            if (dirInfo.Parent != null)
                ReportLib.CreateDirectory(dirInfo.Parent);
            if (dirInfo.Exists)
                return;
            dirInfo.Create();
        }

        /// <summary>
        /// lay report cache trong sql
        /// </summary>
        /// <param name="sysObj">sys</param>
        /// <param name="id">id</param>
        /// <param name="pathFile">Path file</param>
        public static void GetTemplateBC(SysObject sysObj, string id, string pathFile)
        {
            try
            {
                // Only ids with stored layout data count. Anything other than exactly one row
                // leaves the local file untouched.
                SqlCommand SQLCommand = new SqlCommand("select hash_code from dmbc where id like @id AND rpt_data IS NOT NULL");
                SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)id;
                DataTable table1 = Sql.ExcuteReader(SQLCommand).Tables[0];
                if (table1.Rows.Count != 1)
                    return;
                DataRow dataRow = table1.Rows[0];
                // The folder is created before writing, so a new template path can be written.
                if (!File.Exists(pathFile))
                    ReportLib.CreateDirectory(new DirectoryInfo(Path.GetDirectoryName(pathFile)));
                if (File.Exists(pathFile))
                {
                    // The read-only attribute is cleared before hashing, so the overwrite below
                    // can succeed.
                    File.SetAttributes(pathFile, FileAttributes.Normal);
                    // A matching hash means the local file already equals the stored layout, and
                    // no download happens.
                    if (dataRow["hash_code"].ToString().Equals(ReportLib.GetMD5HashFromFile(pathFile)))
                        return;
                }
                // The layout bytes are fetched in a second query only when they are needed.
                SQLCommand = new SqlCommand("select rpt_data from dmbc where id like @id");
                SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)id;
                DataTable table2 = Sql.ExcuteReader(SQLCommand).Tables[0];
                byte[] buffer = (byte[])table2.Rows[0]["rpt_data"];
                // FileMode.Create truncates any existing file, so the stored layout fully replaces
                // the local one.
                FileStream fileStream = new FileStream(pathFile, FileMode.Create);
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and swallowed. The caller then checks
                // File.Exists to decide whether to use the template.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
