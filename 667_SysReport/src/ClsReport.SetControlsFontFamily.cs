/*
 * Walks a report's control tree depth-first and restyles every label, table cell, check box and
 * rich-text control, and every pivot grid, using font, text and number-format options read through
 * SysObj.GetOption and registration rows from SysObj.GetRegInfo. Controls recognised by name, or
 * by an alias in their Tag, get header values such as report name, user, dates, phone, fax,
 * addresses and fixed texts. Unrecognised labels and table cells get their numeric and currency
 * format strings rebuilt, or a generated BeforePrint script for <<DECL:...>> formats. On the top
 * call with isFirst set, each sub-report layout listed in refReport is loaded, processed by this
 * same method and saved back. Each call ends by passing the date, sub-date, phone and fax labels
 * it found to AlignHeaderLabels.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using SysLib;
using SmErrorLib;

namespace SysReport
{
	public partial class ClsReport : MarshalByRefObject
	{
		/// <summary>
		/// parent_control must be an XRControl, because its Controls collection is read through an
		/// 'as' cast. titleReport is only used for the lblreporttitle control. dtReport, isFirst,
		/// refReport and filePath only matter for the sub-report pass at the end. lang only decides
		/// whether the sub-date label's font style is changed.
		/// </summary>
		public static void SetControlsFontFamily(
			object parent_control,
			string titleReport,
			SysObject SysObj,
			string refReport,
			string filePath,
			DataTable dtReport = null,
			bool isFirst = false,
			string lang = "") 
		{
			// Each font option is read as "family;size" and split on ';', so index 0 is the family
			// and index 1 is parsed as a point size. For example, "Tahoma;9" gives ["Tahoma",
			// "9"]. A DBNull option turns into an empty string and then a one-element array, so
			// every later Length > 1 check skips it.
			var d_font_setting = SysObj.GetOption("P_REPORT_FONT_FAMILY").ToString().Split(';');
			var d_font_setting_alt = SysObj.GetOption("P_REPORT_FONT_FAMILY_LATIN").ToString().Split(';');
			var d_font_setting_lang_param = SysObj.GetOption("P_REPORT_LANG_FONT").ToString().Split(';');
			// The match is on the exact type, so only a plain XtraReport gets these references.
			// Child controls reached by recursion never do, but the freshly loaded sub-report
			// layouts below do. Existing references are extended, and an empty list becomes just
			// System.Collections.
			if (parent_control.GetType().Equals(typeof(XtraReport))) {
				var reportInput = parent_control as XtraReport;
				if (!string.IsNullOrEmpty(reportInput.ScriptReferencesString)) {
					reportInput.ScriptReferencesString += ";System.IO";
					reportInput.ScriptReferencesString += ";System.Collections";
				} else reportInput.ScriptReferencesString = "System.Collections";
			}

			// These are locals, so each recursive call collects them only from its own direct
			// children and aligns them itself at the end. If several children match the same name,
			// the last one visited is kept. Any of them can still be null when AlignHeaderLabels
			// is called.
			XRControl dateLabel = null;
			XRControl dateSubLabel = null;
			XRControl phoneLabel = null;
			XRControl faxLabel = null;

			// Children that have their own children are recursed into before the child itself is
			// styled. The recursive call passes isFirst false, so sub-report files are only opened
			// from the outermost call.
			foreach (XRControl child in (parent_control as XRControl).Controls) 
			{
				if (child.Controls.Count > 0)
					SetControlsFontFamily(child, titleReport, SysObj, refReport, filePath, dtReport, false, lang);
				// Types are compared exactly, so subclasses of these controls fall through and are
				// not restyled.
				if (child.GetType().Equals(typeof(XRLabel))
					|| child.GetType().Equals(typeof(XRTableCell))
					|| child.GetType().Equals(typeof(XRCheckBox))
					|| child.GetType().Equals(typeof(XRRichText))) 
				{
					// The flags come from the control's Tag. It is split on ';', and each token is
					// trimmed and upper-cased to match a keyword. Any token that is not a keyword
					// becomes defaultText, and the last such token wins. defaultText then works as
					// an alias for the control name in every name test below. For example, the Tag
					// "force_font_size; lblPhone" sets isFontSize and makes the control act as
					// lblphone. A trailing ';' produces an empty token, which resets defaultText
					// to "".
					bool isFontSize = false;
					bool isFontFamily = false;
					bool isUseDefaultSize = false;
					bool isUseDefaultFont = false;
					bool isNoPadding = false;
					string defaultText = "";
					// A null Tag leaves every flag false and defaultText empty, so the control is
					// matched by its Name alone.
					if (child.Tag != null) {
						foreach (string tag in child.Tag.ToString().Split(';')) {
							switch (tag.Trim().ToUpper()) {
								case "FORCE_FONT_SIZE": isFontSize = true; break;
								case "FORCE_FONT_FAMILY": isFontFamily = true; break;
								case "SETTING_FONT_SIZE": isUseDefaultSize = true; break;
								case "SETTING_FONT_FAMILY": isUseDefaultFont = true; break;
								case "NO_PADDING": isNoPadding = true; break;
								default: defaultText = tag.Trim(); break;
							}
						}
					}
					// PaddingInfo takes left, right, top and bottom, so this gives 2 units on each
					// side and none above or below. The NO_PADDING tag keeps the designer padding.
					if (!isNoPadding) child.Padding = new PaddingInfo(2, 2, 0, 0);
					// The SETTING_FONT_SIZE tag (isUseDefaultSize) is what keeps the designer
					// colour here. Without it, the text colour is reset to black.
					if (!isUseDefaultSize) child.ForeColor = System.Drawing.Color.Black;

					// The title and lblfixed1 to lblfixed8 skip the general font rules and
					// header-field handling. They are handled in the final else branch, which uses
					// the Latin and language font options instead.
					var ignoreReset = new string[] { 
						"lblreporttitle",
						"lblfixed1",
						"lblfixed2",
						"lblfixed3",
						"lblfixed4",
						"lblfixed5",
						"lblfixed6",
						"lblfixed7",
						"lblfixed8"
					};
					// Both the trimmed name and the Tag alias are compared in lower case, so
					// matching is case-insensitive. The same convention holds in every name test
					// below.
					if (!ignoreReset.Contains(child.Name.Trim().ToLower())
						&& !ignoreReset.Contains(defaultText.ToLower())) 
						{
						// When no report font is configured, controls fall back to Arial, keeping
						// their size and style. FORCE_FONT_SIZE suppresses this. Rich text keeps
						// its formatting and only has the current font name replaced inside the
						// RTF markup.
						if (SysObj.GetOption("P_REPORT_FONT_FAMILY").Equals(System.DBNull.Value)) {
							if (!isFontSize) {
								if (!child.GetType().Equals(typeof(XRRichText)))
									child.Font = new Font("Arial", child.Font.Size, child.Font.Style);
								else
									((XRRichText)(child as XRRichText)).Rtf = ((XRRichText)(child as XRRichText)).Rtf.Replace(child.Font.Name, "Arial");
							}
						} else if (isFontSize || isFontFamily) {
							// The forced branches still need a valid size in the setting, even
							// when only the family is applied. float.TryParse sets fsize_p to 0 on
							// failure, so a setting like "Tahoma;abc" fails the > 0 test and
							// nothing changes.
							if (d_font_setting.Length > 1) {
								float fsize_p = -1;
								bool fsize_sp = float.TryParse(d_font_setting[1], out fsize_p);
								if (fsize_p > 0) {
									// With both tags, the font is rebuilt from its own name, size
									// and style, so the configured values are not applied. With
									// only FORCE_FONT_SIZE, the configured size replaces the
									// control's size and the family is kept. Rich text is left
									// alone in that case.
									if (isFontSize && isFontFamily) {
										if (!child.GetType().Equals(typeof(XRRichText))) child.Font = new Font(child.Font.Name, child.Font.Size, child.Font.Style);
									} else if (isFontSize) {
										if (!child.GetType().Equals(typeof(XRRichText))) child.Font = new Font(child.Font.Name, fsize_p, child.Font.Style);
									} else if (isFontFamily) {
										// With only FORCE_FONT_FAMILY, the configured family
										// replaces the family and the control's own size is kept.
										// Rich text gets the family name swapped in its RTF.
										if (!child.GetType().Equals(typeof(XRRichText))) child.Font = new Font(d_font_setting[0], child.Font.Size, child.Font.Style);
										else ((XRRichText)(child as XRRichText)).Rtf = ((XRRichText)(child as XRRichText)).Rtf.Replace(child.Font.Name, d_font_setting[0]);
									}
								}
							}
						} else {
							// Untagged controls take both configured values. For example,
							// "Tahoma;9" gives Tahoma 9 pt in the control's existing style. For
							// rich text only the family name is replaced in the RTF, so its sizes
							// stay as designed.
							if (d_font_setting.Length > 1) {
								float fsize_p = -1;
								bool fsize_sp = float.TryParse(d_font_setting[1], out fsize_p);
								if (fsize_p > 0) {
									if (!child.GetType().Equals(typeof(XRRichText))) child.Font = new Font(d_font_setting[0], fsize_p, child.Font.Style);
									else ((XRRichText)(child as XRRichText)).Rtf = ((XRRichText)(child as XRRichText)).Rtf.Replace(child.Font.Name, d_font_setting[0]);
								}
							}
						}

                        // The header fields below form one else-if chain, so the first matching
                        // name or alias decides the handling. The placeholder text ({0} to {3})
                        // stays unless multi mode below overwrites it.
                        if (child.Name.Trim().ToLower().Equals("lblreportname")
                            || defaultText.ToLower().Equals("lblreportname")) {
							child.Text = "{0}";
							// Multi mode is on when registration row 12's reg_key equals MULTI,
							// ignoring case. Once GetRegInfo returns a table, it must have at
							// least 13 rows for this test. Row 0 then supplies the report name
							// text.
							if (SysObj.GetRegInfo() != null && SysObj.GetRegInfo().Rows[12]["reg_key"].ToString().ToUpper().Equals("MULTI")) {
								var UIMode = SysObj.GetOption("U_INPUT_UI_MODE").ToString().Trim();
								// U_INPUT_UI_MODE values: L_Latin uses the text as stored, and
								// R_Latin upper-cases it. Bottom uses the stored text in bold. Any
								// other value, including empty, upper-cases it and makes it bold.
								// Bold replaces the whole style, so italic or underline from the
								// designer is dropped.
								if (UIMode.Equals("L_Latin")) child.Text = SysObj.GetRegInfo().Rows[0]["reg_key"].ToString();
									else if (UIMode.Equals("R_Latin")) child.Text = SysObj.GetRegInfo().Rows[0]["reg_key"].ToString().ToUpper();
									else if (UIMode.Equals("Bottom")) {
										child.Text = SysObj.GetRegInfo().Rows[0]["reg_key"].ToString();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									} else {
										child.Text = SysObj.GetRegInfo().Rows[0]["reg_key"].ToString().ToUpper();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									}
							}
						} else if (child.Name.Trim().ToLower().Equals("lblusername")
								|| defaultText.ToLower().Equals("lblusername")) {
							child.Text = "{1}";
							// Same mode rules as the report name, but the text comes from
							// registration row 2.
							if (SysObj.GetRegInfo() != null && SysObj.GetRegInfo().Rows[12]["reg_key"].ToString().ToUpper().Equals("MULTI")) {
								var UIMode = SysObj.GetOption("U_INPUT_UI_MODE").ToString().Trim();
								if (UIMode.Equals("L_Latin")) child.Text = SysObj.GetRegInfo().Rows[2]["reg_key"].ToString();
									else if (UIMode.Equals("R_Latin")) child.Text = SysObj.GetRegInfo().Rows[2]["reg_key"].ToString().ToUpper();
									else if (UIMode.Equals("Bottom")) {
										child.Text = SysObj.GetRegInfo().Rows[2]["reg_key"].ToString();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									} else {
										child.Text = SysObj.GetRegInfo().Rows[2]["reg_key"].ToString().ToUpper();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									}
							}
						} else if (child.Name.Trim().ToLower().Equals("lblreportdate")
								|| defaultText.ToLower().Equals("lblreportdate")) {
							child.Text = "{2}";
							// Row 4 supplies the date text. Unlike the two labels above, the Latin
							// modes also reset the style to Regular.
							if (SysObj.GetRegInfo() != null && SysObj.GetRegInfo().Rows[12]["reg_key"].ToString().ToUpper().Equals("MULTI")) {
								var UIMode = SysObj.GetOption("U_INPUT_UI_MODE").ToString().Trim();
								if (UIMode.Equals("L_Latin")) {
										child.Text = SysObj.GetRegInfo().Rows[4]["reg_key"].ToString();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Regular);
									} else if (UIMode.Equals("R_Latin")) {
										child.Text = SysObj.GetRegInfo().Rows[4]["reg_key"].ToString().ToUpper();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Regular);
									} else if (UIMode.Equals("Bottom")) {
										child.Text = SysObj.GetRegInfo().Rows[4]["reg_key"].ToString();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									} else {
										child.Text = SysObj.GetRegInfo().Rows[4]["reg_key"].ToString().ToUpper();
										child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									}
							}
							// Kept for AlignHeaderLabels at the end of this call.
							dateLabel = child;
                        } else if (child.Name.Trim().ToLower().Equals("lblreportdate_sub")
								|| defaultText.ToLower().Equals("lblreportdate_sub")) {
							child.Text = "{3}";
							// Row 6 supplies the sub-date text with the same case rules. The style
							// is only changed when lang, trimmed and lower-cased, is not "en". The
							// default empty lang therefore does apply the style.
							if (SysObj.GetRegInfo() != null && SysObj.GetRegInfo().Rows[12]["reg_key"].ToString().ToUpper().Equals("MULTI")) {
								var UIMode = SysObj.GetOption("U_INPUT_UI_MODE").ToString().Trim();
								if (UIMode.Equals("L_Latin")) {
										child.Text = SysObj.GetRegInfo().Rows[6]["reg_key"].ToString();
										if (!lang.ToLower().Trim().Equals("en")) child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Regular);
									} else if (UIMode.Equals("R_Latin")) {
										child.Text = SysObj.GetRegInfo().Rows[6]["reg_key"].ToString().ToUpper();
										if (!lang.ToLower().Trim().Equals("en")) child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Regular);
									} else if (UIMode.Equals("Bottom")) {
										child.Text = SysObj.GetRegInfo().Rows[6]["reg_key"].ToString();
										if (!lang.ToLower().Trim().Equals("en")) child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
									} else {
										child.Text = SysObj.GetRegInfo().Rows[6]["reg_key"].ToString().ToUpper();
                                        if (!lang.ToLower().Trim().Equals("en")) child.Font = new Font(child.Font.Name, child.Font.Size, FontStyle.Bold);
                                    }
							}
							dateSubLabel = child;
						} else if (child.Name.Trim().ToLower().Equals("lblnotename")
								|| defaultText.ToLower().Equals("lblnotename")) {
							// A null option gives an empty label. A DBNull option also ends up
							// empty, because its ToString is "".
							child.Text = SysObj.GetOption("P_REPORT_NOTE") == null ? "" : SysObj.GetOption("P_REPORT_NOTE").ToString();
						} else if (child.Name.Trim().ToLower().Equals("lblphone")
								|| defaultText.ToLower().Equals("lblphone")) {
							// The phone number gets a fixed prefix. The label is hidden only when
							// P_REPORT_IS_PRINT_PHONE trims to exactly "-1". The fax label below
							// is hidden by the same option.
							child.Text = "ĐT: " + (SysObj.GetOption("P_REPORT_PHONE") == null ? "" : SysObj.GetOption("P_REPORT_PHONE").ToString());
							var isPrintPhone = SysObj.GetOption("P_REPORT_IS_PRINT_PHONE");
							if (isPrintPhone != null && isPrintPhone.ToString().Trim().Equals("-1")) child.Visible = false;
							phoneLabel = child;
						} else if (child.Name.Trim().ToLower().Equals("lblfax")
								|| defaultText.ToLower().Equals("lblfax")) {
							child.Text = "FAX: " + (SysObj.GetOption("P_REPORT_FAX") == null ? "" : SysObj.GetOption("P_REPORT_FAX").ToString());
							var isPrintPhone = SysObj.GetOption("P_REPORT_IS_PRINT_PHONE");
							if (isPrintPhone != null && isPrintPhone.ToString().Trim().Equals("-1")) child.Visible = false;
							faxLabel = child;
						} else if (child.Name.Trim().ToLower().Equals("lbladdress2")
								|| defaultText.ToLower().Equals("lbladdress2")) {
							child.Text = SysObj.GetOption("P_REPORT_ADDRESS_2") == null ? "" : SysObj.GetOption("P_REPORT_ADDRESS_2").ToString().ToUpper();
						} else if (child.Name.Trim().ToLower().Equals("lbladdress3")
								|| defaultText.ToLower().Equals("lbladdress3")) {
							child.Text = SysObj.GetOption("P_REPORT_ADDRESS_3") == null ? "" : SysObj.GetOption("P_REPORT_ADDRESS_3").ToString();
						} else if (child.Name.Trim().ToLower().Equals("lbladdress4")
								|| defaultText.ToLower().Equals("lbladdress4")) {
							child.Text = SysObj.GetOption("P_REPORT_ADDRESS_4") == null ? "" : SysObj.GetOption("P_REPORT_ADDRESS_4").ToString();
						} else if (child.Name.Trim().ToLower().Equals("lblvippeople")
								|| defaultText.ToLower().Equals("lblvippeople")) {
							child.Text = SysObj.GetOption("P_REPORT_UP_SHOW_CATEGORY") == null ? "" : SysObj.GetOption("P_REPORT_UP_SHOW_CATEGORY").ToString();
						} else if (child.Name.Trim().ToLower().Equals("lblwelcome")
								|| defaultText.ToLower().Equals("lblwelcome")) {
							child.Text = (SysObj.GetOption("P_REPORT_UP_SHOW_NAME") == null ? "" : SysObj.GetOption("P_REPORT_UP_SHOW_NAME").ToString());
						} else if (child.Name.Trim().ToLower().Equals("lblextra")
								|| defaultText.ToLower().Equals("lblextra")) {
							child.Text = SysObj.GetOption("P_REPORT_EXTRA") == null ? "" : SysObj.GetOption("P_REPORT_EXTRA").ToString();
                        } else if (child.Text.Contains("<<HIS>>")) {
                            child.Text = child.Text.Replace("<<HIS>>", SysObj.GetOption("P_REPORT_HIS_NAME").ToString());
                        } else if (child.Text.Contains("<<HOS>>")) {
							child.Text = child.Text.Replace("<<HOS>>", SysObj.GetOption("P_REPORT_HOS_NAME").ToString());
						} else if (child.Name.Trim().ToLower().Equals("lblcurrentuser")
								|| defaultText.ToLower().Equals("lblcurrentuser")) {
							var userName = "";
							// The name comes from the first UserInfo row's user_name column,
							// trimmed. It is empty when UserInfo has no rows.
							if (SysObj.UserInfo.Rows.Count > 0) userName = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
							child.Text = userName;
						} else if (child.Name.Trim().ToLower().Equals("lblpagerange")
								|| defaultText.ToLower().Equals("lblpagerange")) {
							// The text is cleared here and left to the PrintOnPage handler. Each
							// time the method reaches this control, += adds another subscription.
							child.Text = "";
							child.PrintOnPage += new PrintOnPageEventHandler(_p_lblPageRange_PrintOnPage);
						} else if (child.Name.Trim().ToLower().Equals("lblpagenumber")
								|| defaultText.ToLower().Equals("lblpagenumber")) {
							child.Text = "";
							child.PrintOnPage += new PrintOnPageEventHandler(_p_lblPageNumber_PrintOnPage);
						} else if (child.Name.Trim().ToLower().Equals("lblpage")
								|| defaultText.ToLower().Equals("lblpage")) {
							// Only the rich-text form of lblpage is handled. Other control types
							// named lblpage match this branch and receive no further changes. The
							// Length check short-circuits, so index 1 is never read from a
							// one-element setting.
							if (child.GetType().Equals(typeof(XRRichText))) {
								float fsize_p = -1;
								bool fsize_sp = d_font_setting.Length > 1 && float.TryParse(d_font_setting[1], out fsize_p);
								child.Text = "";
								if (fsize_p > 0) child.Font = new Font(d_font_setting[0], fsize_p, child.Font.Style);
								child.PrintOnPage += new PrintOnPageEventHandler(_p_lbltxt_PrintOnPage);
							}
						} else {
							// This is the fallback for ordinary labels: a literal {0} in the text
							// is replaced with the report name option.
							if (child.Text.Contains(@"{0}")) child.Text = child.Text.Replace(@"{0}", SysObj.GetOption("P_REPORT_NAME").ToString());
							// The format rules below form an else-if chain. Its first test uses
							// Contains, so the pattern may appear anywhere in the format, while
							// the later tests need an exact match. Each match rebuilds the format
							// from P_REPORT_THOUSAND_SEP. For example, with "#,##" and
							// SETTING_FONT_FAMILY set it becomes "{0:#,##0;;}", and without it
							// "{0:#,## 0;;}". The empty second and third sections mean negatives
							// and zeros follow those custom-format section rules.
							if (child.GetType().Equals(typeof(XRLabel))) {
								var chlTemp = (child as XRLabel);
								if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Contains(@"{0:#,#;(#,#);#;}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:#,#;(#,#);#;NN}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:d}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:d2}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:n}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:c}")) {
									// The currency format option is placed before 0 the same way,
									// with a space unless SETTING_FONT_FAMILY is set.
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + SysObj.GetOption("P_REPORT_CURRENCY_FORMAT").ToString() + "0;;}";
									else child.DataBindings["Text"].FormatString = string.Concat(@"{0:", SysObj.GetOption("P_REPORT_CURRENCY_FORMAT"), " 0;;}");
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Contains(@"<<DECL:")) {
									// DataMember must be "table.column", because index 1 of the
									// split is read. The generated method is named after the
									// control, and the same text is only appended once to the root
									// report's ScriptsSource.
									var strDecl = child.DataBindings["Text"].DataMember;
									var strTbName = strDecl.Split('.')[0];
									var strColName = strDecl.Split('.')[1];
									// The script reads the current value by "table.column" and, if
									// that is null, by the bare column name. It then replaces both
									// <<DECL:table.column>> and <<DECL:column>> in the format with
									// the value. For example, the format "Total:
									// <<DECL:orders.total>>" with value 12 prints "Total: 12".
									var script = string.Concat(new string[] {
										"\r\n\tprivate void ",
										child.Name,
										"_BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e)\r\n\t{\r\n\t\tobject value = GetCurrentColumnValue(\"",
										strTbName,
										".",
										strColName,
										"\");\r\n\t\tif (value == null) value = GetCurrentColumnValue(\"",
										strColName,
										"\");\r\n\t\tstring member = \"",
										strTbName,
										".",
										strColName,
										"\";\r\n\t\tstring column = \"",
										strColName,
										"\";\r\n\t\tstring format = \"",
										child.DataBindings["Text"].FormatString,
										"\";\r\n\t\t((DevExpress.XtraReports.UI.XRControl)sender).Text = format.Replace(\"<<DECL:\" + member + \">>\", System.Convert.ToString(value)).Replace(\"<<DECL:\" + column + \">>\", System.Convert.ToString(value));\r\n\t}\r\n"
									});
									if (!child.RootReport.ScriptsSource.Contains(script)) child.RootReport.ScriptsSource += script;
									((DevExpress.XtraReports.UI.XRControlEvents)child.Scripts).OnBeforePrint = child.Name + "_BeforePrint";
								}
								// Summary formats are checked separately from the data binding,
								// not as part of its else-if chain, so both can be rewritten on
								// one control. The same separator and currency rules apply, but
								// every test here is an exact match.
								if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:#,#;(#,#);#;}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else chlTemp.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:#,#;(#,#);#;NN}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else chlTemp.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:d}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else chlTemp.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:d2}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else chlTemp.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:n}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else chlTemp.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (chlTemp.Summary != null && chlTemp.Summary.FormatString.Equals(@"{0:c}")) {
									if (isUseDefaultFont) chlTemp.Summary.FormatString = @"{0:" + SysObj.GetOption("P_REPORT_CURRENCY_FORMAT").ToString() + "0;;}";
									else chlTemp.Summary.FormatString = string.Concat(@"{0:", SysObj.GetOption("P_REPORT_CURRENCY_FORMAT"), " 0;;}");
								}
							} else if (child.GetType().Equals(typeof(XRTableCell))) {
								// Table cells follow the same format rules as labels, including
								// the separate summary check.
								var xlbl = child as XRTableCell;
								if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Contains(@"{0:#,#;(#,#);#;}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:#,#;(#,#);#;NN}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:d}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:d2}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:n}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + "0;;}";
									else child.DataBindings["Text"].FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Equals(@"{0:c}")) {
									if (isUseDefaultFont) child.DataBindings["Text"].FormatString = @"{0:" + SysObj.GetOption("P_REPORT_CURRENCY_FORMAT").ToString() + "0;;}";
									else child.DataBindings["Text"].FormatString = string.Concat(@"{0:", SysObj.GetOption("P_REPORT_CURRENCY_FORMAT"), " 0;;}");
								} else if (child.DataBindings["Text"] != null && child.DataBindings["Text"].FormatString.Contains(@"<<DECL:")) {
									var strDecl = child.DataBindings["Text"].DataMember;
									var strTbName = strDecl.Split('.')[0];
									var strColName = strDecl.Split('.')[1];
									// Unlike the label version, this cell script looks the value
									// up by column name only. It still replaces both token forms.
									var script = string.Concat(new string[] {
										"\r\n\tprivate void ",
										child.Name,
										"_BeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e)\r\n\t{\r\n\t\tobject value = GetCurrentColumnValue(\"",
										strColName,
										"\");\r\n\t\tstring member = \"",
										strTbName,
										".",
										strColName,
										"\";\r\n\t\tstring column = \"",
										strColName,
										"\";\r\n\t\tstring format = \"",
										child.DataBindings["Text"].FormatString,
										"\";\r\n\t\t((DevExpress.XtraReports.UI.XRControl)sender).Text = format.Replace(\"<<DECL:\" + member + \">>\", System.Convert.ToString(value)).Replace(\"<<DECL:\" + column + \">>\", System.Convert.ToString(value));\r\n\t}\r\n"
									});
									if (!child.RootReport.ScriptsSource.Contains(script)) child.RootReport.ScriptsSource += script;
									((DevExpress.XtraReports.UI.XRControlEvents)child.Scripts).OnBeforePrint = child.Name + "_BeforePrint";
								}
								// Cell summaries are rewritten independently of the cell's data
								// binding, with exact matches only.
								if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:#,#;(#,#);#;}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else xlbl.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:#,#;(#,#);#;NN}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else xlbl.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:d}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else xlbl.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:d2}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else xlbl.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:n}")) {
									var decimalSep = SysObj.GetOption("P_REPORT_THOUSAND_SEP").ToString();
									if (SysObj.GetOption("P_REPORT_DECIMAL_SEP").ToString().Equals("Dot")) {
										string[] xDecimalSep = decimalSep.Split(';');
										if (xDecimalSep.Length > 1 && xDecimalSep[1].StartsWith(";")) xDecimalSep[1] = "\"" + xDecimalSep[1].Substring(1).Trim() + "\";";
										decimalSep = string.Join(";", xDecimalSep);
									}
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + decimalSep + "0;;}";
									else xlbl.Summary.FormatString = @"{0:" + decimalSep + " 0;;}";
								} else if (xlbl.Summary != null && xlbl.Summary.FormatString.Equals(@"{0:c}")) {
									if (isUseDefaultFont) xlbl.Summary.FormatString = @"{0:" + SysObj.GetOption("P_REPORT_CURRENCY_FORMAT").ToString() + "0;;}";
									else xlbl.Summary.FormatString = string.Concat(@"{0:", SysObj.GetOption("P_REPORT_CURRENCY_FORMAT"), " 0;;}");
								}
							}
						}
					} else {
						// The title text is the caller's titleReport in upper case. Its font comes
						// from P_REPORT_FONT_FAMILY_LATIN, falling back to Arial when that option
						// is DBNull and FORCE_FONT_SIZE is absent.
						if (child.Name.Trim().ToLower().Equals("lblreporttitle")
								|| defaultText.ToLower().Equals("lblreporttitle")) {
							child.Text = titleReport.ToUpper();
							if (SysObj.GetOption("P_REPORT_FONT_FAMILY_LATIN").Equals(System.DBNull.Value)) {
								if (!isFontSize) child.Font = new Font("Arial", child.Font.Size, child.Font.Style);
							} else {
								if (d_font_setting_alt.Length > 1) {
									float fsize_p = -1;
									bool fsize_sp = float.TryParse(d_font_setting_alt[1], out fsize_p);
									if (fsize_p > 0) child.Font = new Font(d_font_setting_alt[0], fsize_p, child.Font.Style);
								}
							}
						} else {
							// Only lblfixed1 to lblfixed8 reach this branch. Their font comes from
							// P_REPORT_LANG_FONT with the same Arial fallback and "family;size"
							// parsing as the title.
							if (SysObj.GetOption("P_REPORT_LANG_FONT").Equals(System.DBNull.Value)) {
								if (!isFontSize) child.Font = new Font("Arial", child.Font.Size, child.Font.Style);
							} else {
								if (d_font_setting_lang_param.Length > 1) {
									float fsize_p = -1;
									bool fsize_sp = float.TryParse(d_font_setting_lang_param[1], out fsize_p);
									if (fsize_p > 0) child.Font = new Font(d_font_setting_lang_param[0], fsize_p, child.Font.Style);
								}
							}

							// Each fixed label n shows option P_REPORT_FIXED_n, or empty text when
							// the option is null.
							if (child.Name.Trim().ToLower().Equals("lblfixed1")
									|| defaultText.ToLower().Equals("lblfixed1")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_1") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_1").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed2")
									|| defaultText.ToLower().Equals("lblfixed2")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_2") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_2").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed3")
									|| defaultText.ToLower().Equals("lblfixed3")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_3") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_3").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed4")
									|| defaultText.ToLower().Equals("lblfixed4")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_4") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_4").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed5")
									|| defaultText.ToLower().Equals("lblfixed5")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_5") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_5").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed6")
									|| defaultText.ToLower().Equals("lblfixed6")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_6") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_6").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed7")
									|| defaultText.ToLower().Equals("lblfixed7")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_7") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_7").ToString();
							} else if (child.Name.Trim().ToLower().Equals("lblfixed8")
									|| defaultText.ToLower().Equals("lblfixed8")) {
								child.Text = SysObj.GetOption("P_REPORT_FIXED_8") == null ? "" : SysObj.GetOption("P_REPORT_FIXED_8").ToString();
							}
						}
					}
				} else if (child.GetType().Equals(typeof(XRPivotGrid))) {
					// The Length check short-circuits, so fsize_p stays -1 and no fonts change
					// when the setting has no size part.
					float fsize_p = -1;
					bool fsize_sp = d_font_setting.Length > 1 && float.TryParse(d_font_setting[1], out fsize_p);
					var pivotGrid = child as XRPivotGrid;
					// A new cell style with 2-unit side padding replaces the grid's cell style on
					// every call.
					var cellStyle = new XRControlStyle();
					cellStyle.Padding = new PaddingInfo(2, 2, 0, 0);
					pivotGrid.Styles.CellStyle = cellStyle;
					// All eleven appearances take the configured family and size, and each keeps
					// its own style.
					if (fsize_p > 0) {
						pivotGrid.Appearance.Cell.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.Cell.Font.Style);
						pivotGrid.Appearance.FieldHeader.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.FieldHeader.Font.Style);
						pivotGrid.Appearance.CustomTotalCell.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.CustomTotalCell.Font.Style);
						pivotGrid.Appearance.FieldValue.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.FieldValue.Font.Style);
						pivotGrid.Appearance.FieldValueGrandTotal.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.FieldValueGrandTotal.Font.Style);
						pivotGrid.Appearance.FieldValueTotal.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.FieldValueTotal.Font.Style);
						pivotGrid.Appearance.FilterSeparator.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.FilterSeparator.Font.Style);
						pivotGrid.Appearance.GrandTotalCell.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.GrandTotalCell.Font.Style);
						pivotGrid.Appearance.HeaderGroupLine.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.HeaderGroupLine.Font.Style);
						pivotGrid.Appearance.Lines.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.Lines.Font.Style);
						pivotGrid.Appearance.TotalCell.Font = new Font(d_font_setting[0], fsize_p, pivotGrid.Appearance.TotalCell.Font.Style);
					}
				}
			}
			// Sub-reports are only processed when isFirst is set, dtReport is given and refReport
			// is not blank. The recursive calls made by the child loop never qualify.
			if (dtReport != null && isFirst && !string.IsNullOrEmpty(refReport.Trim()))
			{
				// The try covers the whole loop, so one failing sub-report logs the exception and
				// abandons the remaining entries. AlignHeaderLabels below still runs.
				try
				{
                                    // The values taken from filePath become filter keys. Single
                                    // quotes are doubled for the DataTable.Select expression, so
                                    // O'Brien becomes 'O''Brien'.
                                    var templateName = GetMau(filePath);
                                    var languageName = GetLan(filePath);
                                    // refReport lists sub-report table names separated by '|'.
                                    foreach (string strRef in refReport.Split('|'))
                                    {
                                        var rs = dtReport.Select("template_name = '" + (templateName ?? "").Replace("'", "''") + "' AND language = '" + (languageName ?? "").Replace("'", "''") + "' AND table_name = '" + strRef.Replace("'", "''") + "'");
                                        // Only the first matching row is used when several rows
                                        // match.
                                        if (rs.Count() > 0)
                                        {
                                            var templatePath = GetPathTemplateReport(rs[0]);
                                            // GetTemplateBC gets the row's layout value and the
                                            // target path before the file's existence is checked.
                                            // The layout is only loaded if a file is there
                                            // afterwards.
                                            GetTemplateBC(SysObj, rs[0]["layout"].ToString(), templatePath);
                                            if (System.IO.File.Exists(templatePath))
                                            {
                                                var xtraReportTemp = new XtraReport();
                                                xtraReportTemp.LoadLayout(templatePath);
                                                // The sub-report is styled with the row's
                                                // description as its title. isFirst is true, so the
                                                // row's own ref_report list is followed in turn.
                                                SetControlsFontFamily(xtraReportTemp, rs[0]["description"].ToString(), SysObj, rs[0]["ref_report"].ToString(), templatePath, dtReport, true, lang);
                                                // Setting the attributes to Normal clears ReadOnly,
                                                // so SaveLayout can overwrite the file.
                                                File.SetAttributes(templatePath, FileAttributes.Normal);
                                                xtraReportTemp.SaveLayout(templatePath);
                                            }
                                        }
                                    }
				}
				catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
			}
			// This runs at every recursion level, using only the labels found among this call's
			// direct children. Any of the four may be null.
			AlignHeaderLabels(dateLabel, dateSubLabel, phoneLabel, faxLabel);
		}
    }
}
