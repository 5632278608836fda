/*
 * Wraps a FrmBrowse window and its XamDataGrid into a browse whose columns, captions, widths, sums
 * and sort order come from a semicolon-separated "browse" string, either set by the caller or read
 * from the dynamicreport table for the procedure, language and user. Keys pressed in the window
 * reach the caller through custom events: PreviewKeyDown marks that the key went down here
 * (KeyDownMe) and whether a Ctrl combination was taken (IsCtrlKey), and KeyUp reads those flags to
 * pick the plain function-key handler. Choosing columns or a template runs ReLoadTemplate. That
 * method first asks the caller to refill the data through ReLoadDataSource, then rebuilds fields
 * and sums with InitFormBrowse, then raises LoadTemplate. The edit and detail buttons follow
 * whether F3 or F5 has a handler and the grid has rows, while print, option, refresh and filter
 * are disabled at load when their handler is missing. procedure, ten_bang and idtemplate are
 * static, so every browse open at the same time shares them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Themes;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;

namespace LorlaNor.SM.FormBrowseDynamic
{
	public class FormBrowseDynamic
	{
		/// <summary>
		/// Raised near the end of frmBrw_Loaded, after the toolbar, drill-down and key handlers are
		/// set up and before GetData runs; the Loaded sender (the window) is passed on.
		/// </summary>
		private FormBrowseDynamic.Form_Loaded _formBrowseLoaded;

		/// <summary>
		/// Raised when Escape is released in the window, unless a KeyUp_All handler is attached,
		/// which takes every key instead.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_Esc _esc;

		private FormBrowseDynamic.GridKeyUp_F1 _f1;

		private FormBrowseDynamic.GridKeyUp_F2 _f2;

		/// <summary>
		/// Fires on F3 release only when the key also went down in this window (KeyDownMe). Its
		/// presence enables btnEdit when rows exist, and frmBrw_Loaded may add a voucher drill-down
		/// handler to it.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_F3 _f3;

		private FormBrowseDynamic.GridKeyUp_F4 _f4;

		/// <summary>
		/// Skipped on release when the press was a Ctrl combination (IsCtrlKey), so Ctrl+F5 doesn't
		/// also run it. Its presence enables btnDetail when the grid has rows.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_F5 _f5;

		private FormBrowseDynamic.GridKeyUp_F6 _f6;

		/// <summary>
		/// Fired both by F7 release and by Ctrl+P in PreviewKeyDown. When it is null at load,
		/// btnPrint is disabled.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_F7 _f7;

		private FormBrowseDynamic.GridKeyUp_F8 _f8;

		private FormBrowseDynamic.GridKeyUp_F9 _f9;

		private FormBrowseDynamic.GridKeyUp_F10 _f10;

		/// <summary>
		/// When null at load, btnOption is disabled.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_F11 _f11;

		private FormBrowseDynamic.GridKeyUp_F12 _f12;

		/// <summary>
		/// Fired by Ctrl+R in PreviewKeyDown after sorting and the group-by header style are
		/// cleared. When null, Ctrl+R does nothing and btnRefresh is disabled at load.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlR;

		/// <summary>
		/// _ctrlF5, _ctrlF6, _ctrlF10 and _ctrlF12 reuse the GridKeyUp_CTRL_R delegate type. They
		/// are raised on key down in PreviewKeyDown, not on key up.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlF5;

		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlF6;

		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlF10;

		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlF12;

		/// <summary>
		/// Fired by Ctrl+L, after which the first record is made active. When null, Ctrl+L returns
		/// at once and btnFilter is disabled at load.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_CTRL_R _ctrlL;

		/// <summary>
		/// Set in PreviewKeyDown when a Ctrl combination was seen, and cleared at the end of
		/// GrdBrowse_KeyUp. For example, Ctrl+F5 fires _ctrlF5 on key down and sets this flag, so
		/// the F5 release that follows skips _f5 and then clears the flag.
		/// </summary>
		private bool IsCtrlKey;

		/// <summary>
		/// When any handler is attached, GrdBrowse_KeyUp hands every released key to it and
		/// dispatches nothing else.
		/// </summary>
		private FormBrowseDynamic.GridKeyUp_All _keyUpAll;

		/// <summary>
		/// Raised last in ReLoadTemplate with the new browse, select and join strings, after the
		/// grid layout has been rebuilt.
		/// </summary>
		private FormBrowseDynamic.GridLoadTemplate _loadTemplate;

		/// <summary>
		/// Raised first in ReLoadTemplate with the new select and join. The caller refills
		/// ObrowseView here, so the columns exist in the table before InitFormBrowse builds the
		/// layout from it.
		/// </summary>
		private FormBrowseDynamic.GridReLoadDataSource _reLoadDataSource;

		/// <summary>
		/// Called without arguments in frmBrw_Loaded, right after the FormBrowse_Loaded handlers.
		/// </summary>
		private FormBrowseDynamic.GetData _getData;

		/// <summary>
		/// The cell area style that was in place before the latest SetRowColorByTag or
		/// SetRowColorByTag2 call, restored by RemoveSetRowColor. Each colouring call overwrites it
		/// with the style current at that moment, so after two calls it holds the first call's
		/// dynamic style, not the grid's own style.
		/// </summary>
		public Style defaultDataRecordCellAreaStyle;

		/// <summary>
		/// The browse layout string: entries separated by ';', parts inside an entry separated by
		/// ':', and the first part is the field name, as btnTemplate_Click parses it.
		/// </summary>
		private string _fieldsValue;

		/// <summary>
		/// While false (set so by the constructor), every data source change passes the new view to
		/// BrowseHelper.UpdateVisibleMaNt0.
		/// </summary>
		private bool _visibleMaNt0;

		/// <summary>
		/// Returns null for no active record and for group-by or other non-data rows, so callers
		/// that read cell values get a DataRecord or nothing.
		/// </summary>
		public DataRecord ActiveRecord
		{
			get
			{
				if (this.frmBrw.GrdBrowse.ActiveRecord == null)
				{
					return null;
				}
				if (this.frmBrw.GrdBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
				{
					return null;
				}
				return (DataRecord)this.frmBrw.GrdBrowse.ActiveRecord;
			}
		}

		public XamDataGrid DataGrid
		{
			get
			{
				return this.frmBrw.GrdBrowse;
			}
		}

		/// <summary>
		/// The getter uses an 'as' cast, so a data source that is not a DataView also reads as
		/// null. The setter only assigns; the grid layout is rebuilt by InitFormBrowse, not here.
		/// </summary>
		public DataView ObrowseView
		{
			get
			{
				if (this.frmBrw.GrdBrowse.DataSource == null)
				{
					return null;
				}
				return this.frmBrw.GrdBrowse.DataSource as DataView;
			}
			set
			{
				this.frmBrw.GrdBrowse.DataSource = value;
			}
		}

		protected string _fields
		{
			get
			{
				return this._fieldsValue;
			}
			set
			{
				this._fieldsValue = value;
			}
		}

		/// <summary>
		/// Setting this does not rebuild the grid. ReLoadTemplate and InitFormBrowse read it when
		/// they lay out the fields and sums.
		/// </summary>
		public string BrowseFields
		{
			get
			{
				return this._fields;
			}
			set
			{
				this._fields = value;
			}
		}

		/// <summary>
		/// Set to true by a caller that wants BrowseHelper.UpdateVisibleMaNt0 left out on data
		/// source changes.
		/// </summary>
		public bool VisibleMaNt0
		{
			get
			{
				return this._visibleMaNt0;
			}
			set
			{
                this._visibleMaNt0 = value;
			}
		}

		/// <summary>
		/// Both accessors use a compare-and-swap loop. Each pass reads the current delegate, builds
		/// the combined or reduced one, and swaps it in only if the field still holds what was
		/// read; otherwise it retries with the newer value, so two concurrent subscriptions can't
		/// overwrite each other. Every event below repeats this pattern on its own field.
		/// </summary>
		public event FormBrowseDynamic.Form_Loaded FormBrowse_Loaded
		{
			add
			{
				FormBrowseDynamic.Form_Loaded formLoaded = this._formBrowseLoaded;
				FormBrowseDynamic.Form_Loaded formLoaded1 = null;
				do
				{
					formLoaded1 = formLoaded;
					formLoaded = Interlocked.CompareExchange<FormBrowseDynamic.Form_Loaded>(ref this._formBrowseLoaded, (FormBrowseDynamic.Form_Loaded)Delegate.Combine(formLoaded1, value), formLoaded);
				}
				while (formLoaded != formLoaded1);
			}
			remove
			{
				FormBrowseDynamic.Form_Loaded formLoaded = this._formBrowseLoaded;
				FormBrowseDynamic.Form_Loaded formLoaded1 = null;
				do
				{
					formLoaded1 = formLoaded;
					formLoaded = Interlocked.CompareExchange<FormBrowseDynamic.Form_Loaded>(ref this._formBrowseLoaded, (FormBrowseDynamic.Form_Loaded)Delegate.Remove(formLoaded1, value), formLoaded);
				}
				while (formLoaded != formLoaded1);
			}
		}

		/// <summary>
		/// Raised on F10 release when the press was not a Ctrl combination; Ctrl+F10 goes to
		/// CTRL_F10 instead.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F10 F10
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F10 gridKeyUpF10 = this._f10;
				FormBrowseDynamic.GridKeyUp_F10 gridKeyUpF101 = null;
				do
				{
					gridKeyUpF101 = gridKeyUpF10;
					gridKeyUpF10 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F10>(ref this._f10, (FormBrowseDynamic.GridKeyUp_F10)Delegate.Combine(gridKeyUpF101, value), gridKeyUpF10);
				}
				while (gridKeyUpF10 != gridKeyUpF101);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F10 gridKeyUpF10 = this._f10;
				FormBrowseDynamic.GridKeyUp_F10 gridKeyUpF101 = null;
				do
				{
					gridKeyUpF101 = gridKeyUpF10;
					gridKeyUpF10 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F10>(ref this._f10, (FormBrowseDynamic.GridKeyUp_F10)Delegate.Remove(gridKeyUpF101, value), gridKeyUpF10);
				}
				while (gridKeyUpF10 != gridKeyUpF101);
			}
		}

		/// <summary>
		/// Raised on F11 release. Subscribing before the window loads keeps btnOption enabled; the
		/// column chooser button added by InitComponents does not go through this event.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F11 F11
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F11 gridKeyUpF11 = this._f11;
				FormBrowseDynamic.GridKeyUp_F11 gridKeyUpF111 = null;
				do
				{
					gridKeyUpF111 = gridKeyUpF11;
					gridKeyUpF11 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F11>(ref this._f11, (FormBrowseDynamic.GridKeyUp_F11)Delegate.Combine(gridKeyUpF111, value), gridKeyUpF11);
				}
				while (gridKeyUpF11 != gridKeyUpF111);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F11 gridKeyUpF11 = this._f11;
				FormBrowseDynamic.GridKeyUp_F11 gridKeyUpF111 = null;
				do
				{
					gridKeyUpF111 = gridKeyUpF11;
					gridKeyUpF11 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F11>(ref this._f11, (FormBrowseDynamic.GridKeyUp_F11)Delegate.Remove(gridKeyUpF111, value), gridKeyUpF11);
				}
				while (gridKeyUpF11 != gridKeyUpF111);
			}
		}

		/// <summary>
		/// Raised on F12 release unless the press was Ctrl+F12, which goes to CTRL_F12.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F12 F12
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F12 gridKeyUpF12 = this._f12;
				FormBrowseDynamic.GridKeyUp_F12 gridKeyUpF121 = null;
				do
				{
					gridKeyUpF121 = gridKeyUpF12;
					gridKeyUpF12 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F12>(ref this._f12, (FormBrowseDynamic.GridKeyUp_F12)Delegate.Combine(gridKeyUpF121, value), gridKeyUpF12);
				}
				while (gridKeyUpF12 != gridKeyUpF121);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F12 gridKeyUpF12 = this._f12;
				FormBrowseDynamic.GridKeyUp_F12 gridKeyUpF121 = null;
				do
				{
					gridKeyUpF121 = gridKeyUpF12;
					gridKeyUpF12 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F12>(ref this._f12, (FormBrowseDynamic.GridKeyUp_F12)Delegate.Remove(gridKeyUpF121, value), gridKeyUpF12);
				}
				while (gridKeyUpF12 != gridKeyUpF121);
			}
		}

		/// <summary>
		/// Raised on F2 release with a fresh EventArgs and this wrapper as sender.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F2 F2
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F2 gridKeyUpF2 = this._f2;
				FormBrowseDynamic.GridKeyUp_F2 gridKeyUpF21 = null;
				do
				{
					gridKeyUpF21 = gridKeyUpF2;
					gridKeyUpF2 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F2>(ref this._f2, (FormBrowseDynamic.GridKeyUp_F2)Delegate.Combine(gridKeyUpF21, value), gridKeyUpF2);
				}
				while (gridKeyUpF2 != gridKeyUpF21);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F2 gridKeyUpF2 = this._f2;
				FormBrowseDynamic.GridKeyUp_F2 gridKeyUpF21 = null;
				do
				{
					gridKeyUpF21 = gridKeyUpF2;
					gridKeyUpF2 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F2>(ref this._f2, (FormBrowseDynamic.GridKeyUp_F2)Delegate.Remove(gridKeyUpF21, value), gridKeyUpF2);
				}
				while (gridKeyUpF2 != gridKeyUpF21);
			}
		}

		/// <summary>
		/// Raised on F3 release only when KeyDownMe is set. frmBrw_Loaded appends its drill-down
		/// handler to the same field, after those already subscribed.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F3 F3
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F3 gridKeyUpF3 = this._f3;
				FormBrowseDynamic.GridKeyUp_F3 gridKeyUpF31 = null;
				do
				{
					gridKeyUpF31 = gridKeyUpF3;
					gridKeyUpF3 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F3>(ref this._f3, (FormBrowseDynamic.GridKeyUp_F3)Delegate.Combine(gridKeyUpF31, value), gridKeyUpF3);
				}
				while (gridKeyUpF3 != gridKeyUpF31);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F3 gridKeyUpF3 = this._f3;
				FormBrowseDynamic.GridKeyUp_F3 gridKeyUpF31 = null;
				do
				{
					gridKeyUpF31 = gridKeyUpF3;
					gridKeyUpF3 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F3>(ref this._f3, (FormBrowseDynamic.GridKeyUp_F3)Delegate.Remove(gridKeyUpF31, value), gridKeyUpF3);
				}
				while (gridKeyUpF3 != gridKeyUpF31);
			}
		}

		/// <summary>
		/// Raised on F4 release, with no Ctrl check.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F4 F4
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F4 gridKeyUpF4 = this._f4;
				FormBrowseDynamic.GridKeyUp_F4 gridKeyUpF41 = null;
				do
				{
					gridKeyUpF41 = gridKeyUpF4;
					gridKeyUpF4 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F4>(ref this._f4, (FormBrowseDynamic.GridKeyUp_F4)Delegate.Combine(gridKeyUpF41, value), gridKeyUpF4);
				}
				while (gridKeyUpF4 != gridKeyUpF41);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F4 gridKeyUpF4 = this._f4;
				FormBrowseDynamic.GridKeyUp_F4 gridKeyUpF41 = null;
				do
				{
					gridKeyUpF41 = gridKeyUpF4;
					gridKeyUpF4 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F4>(ref this._f4, (FormBrowseDynamic.GridKeyUp_F4)Delegate.Remove(gridKeyUpF41, value), gridKeyUpF4);
				}
				while (gridKeyUpF4 != gridKeyUpF41);
			}
		}

		/// <summary>
		/// Raised on F5 release unless Ctrl was part of the press. Subscribers decide whether
		/// btnDetail is enabled.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F5 F5
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F5 gridKeyUpF5 = this._f5;
				FormBrowseDynamic.GridKeyUp_F5 gridKeyUpF51 = null;
				do
				{
					gridKeyUpF51 = gridKeyUpF5;
					gridKeyUpF5 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F5>(ref this._f5, (FormBrowseDynamic.GridKeyUp_F5)Delegate.Combine(gridKeyUpF51, value), gridKeyUpF5);
				}
				while (gridKeyUpF5 != gridKeyUpF51);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F5 gridKeyUpF5 = this._f5;
				FormBrowseDynamic.GridKeyUp_F5 gridKeyUpF51 = null;
				do
				{
					gridKeyUpF51 = gridKeyUpF5;
					gridKeyUpF5 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F5>(ref this._f5, (FormBrowseDynamic.GridKeyUp_F5)Delegate.Remove(gridKeyUpF51, value), gridKeyUpF5);
				}
				while (gridKeyUpF5 != gridKeyUpF51);
			}
		}

		/// <summary>
		/// Raised on F6 release unless the press was Ctrl+F6.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F6 F6
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F6 gridKeyUpF6 = this._f6;
				FormBrowseDynamic.GridKeyUp_F6 gridKeyUpF61 = null;
				do
				{
					gridKeyUpF61 = gridKeyUpF6;
					gridKeyUpF6 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F6>(ref this._f6, (FormBrowseDynamic.GridKeyUp_F6)Delegate.Combine(gridKeyUpF61, value), gridKeyUpF6);
				}
				while (gridKeyUpF6 != gridKeyUpF61);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F6 gridKeyUpF6 = this._f6;
				FormBrowseDynamic.GridKeyUp_F6 gridKeyUpF61 = null;
				do
				{
					gridKeyUpF61 = gridKeyUpF6;
					gridKeyUpF6 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F6>(ref this._f6, (FormBrowseDynamic.GridKeyUp_F6)Delegate.Remove(gridKeyUpF61, value), gridKeyUpF6);
				}
				while (gridKeyUpF6 != gridKeyUpF61);
			}
		}

		/// <summary>
		/// Raised on F7 release, which is marked handled, and also on Ctrl+P key down.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F7 F7
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F7 gridKeyUpF7 = this._f7;
				FormBrowseDynamic.GridKeyUp_F7 gridKeyUpF71 = null;
				do
				{
					gridKeyUpF71 = gridKeyUpF7;
					gridKeyUpF7 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F7>(ref this._f7, (FormBrowseDynamic.GridKeyUp_F7)Delegate.Combine(gridKeyUpF71, value), gridKeyUpF7);
				}
				while (gridKeyUpF7 != gridKeyUpF71);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F7 gridKeyUpF7 = this._f7;
				FormBrowseDynamic.GridKeyUp_F7 gridKeyUpF71 = null;
				do
				{
					gridKeyUpF71 = gridKeyUpF7;
					gridKeyUpF7 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F7>(ref this._f7, (FormBrowseDynamic.GridKeyUp_F7)Delegate.Remove(gridKeyUpF71, value), gridKeyUpF7);
				}
				while (gridKeyUpF7 != gridKeyUpF71);
			}
		}

		/// <summary>
		/// Raised on F8 release.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F8 F8
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F8 gridKeyUpF8 = this._f8;
				FormBrowseDynamic.GridKeyUp_F8 gridKeyUpF81 = null;
				do
				{
					gridKeyUpF81 = gridKeyUpF8;
					gridKeyUpF8 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F8>(ref this._f8, (FormBrowseDynamic.GridKeyUp_F8)Delegate.Combine(gridKeyUpF81, value), gridKeyUpF8);
				}
				while (gridKeyUpF8 != gridKeyUpF81);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F8 gridKeyUpF8 = this._f8;
				FormBrowseDynamic.GridKeyUp_F8 gridKeyUpF81 = null;
				do
				{
					gridKeyUpF81 = gridKeyUpF8;
					gridKeyUpF8 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F8>(ref this._f8, (FormBrowseDynamic.GridKeyUp_F8)Delegate.Remove(gridKeyUpF81, value), gridKeyUpF8);
				}
				while (gridKeyUpF8 != gridKeyUpF81);
			}
		}

		/// <summary>
		/// Raised on F9 release.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F9 F9
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F9 gridKeyUpF9 = this._f9;
				FormBrowseDynamic.GridKeyUp_F9 gridKeyUpF91 = null;
				do
				{
					gridKeyUpF91 = gridKeyUpF9;
					gridKeyUpF9 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F9>(ref this._f9, (FormBrowseDynamic.GridKeyUp_F9)Delegate.Combine(gridKeyUpF91, value), gridKeyUpF9);
				}
				while (gridKeyUpF9 != gridKeyUpF91);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F9 gridKeyUpF9 = this._f9;
				FormBrowseDynamic.GridKeyUp_F9 gridKeyUpF91 = null;
				do
				{
					gridKeyUpF91 = gridKeyUpF9;
					gridKeyUpF9 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F9>(ref this._f9, (FormBrowseDynamic.GridKeyUp_F9)Delegate.Remove(gridKeyUpF91, value), gridKeyUpF9);
				}
				while (gridKeyUpF9 != gridKeyUpF91);
			}
		}

		/// <summary>
		/// Raised on Escape release; the key is not marked handled here.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_Esc Esc
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_Esc gridKeyUpEsc = this._esc;
				FormBrowseDynamic.GridKeyUp_Esc gridKeyUpEsc1 = null;
				do
				{
					gridKeyUpEsc1 = gridKeyUpEsc;
					gridKeyUpEsc = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_Esc>(ref this._esc, (FormBrowseDynamic.GridKeyUp_Esc)Delegate.Combine(gridKeyUpEsc1, value), gridKeyUpEsc);
				}
				while (gridKeyUpEsc != gridKeyUpEsc1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_Esc gridKeyUpEsc = this._esc;
				FormBrowseDynamic.GridKeyUp_Esc gridKeyUpEsc1 = null;
				do
				{
					gridKeyUpEsc1 = gridKeyUpEsc;
					gridKeyUpEsc = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_Esc>(ref this._esc, (FormBrowseDynamic.GridKeyUp_Esc)Delegate.Remove(gridKeyUpEsc1, value), gridKeyUpEsc);
				}
				while (gridKeyUpEsc != gridKeyUpEsc1);
			}
		}

		/// <summary>
		/// Raised on F1 release.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_F1 F1
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_F1 gridKeyUpF1 = this._f1;
				FormBrowseDynamic.GridKeyUp_F1 gridKeyUpF11 = null;
				do
				{
					gridKeyUpF11 = gridKeyUpF1;
					gridKeyUpF1 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F1>(ref this._f1, (FormBrowseDynamic.GridKeyUp_F1)Delegate.Combine(gridKeyUpF11, value), gridKeyUpF1);
				}
				while (gridKeyUpF1 != gridKeyUpF11);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_F1 gridKeyUpF1 = this._f1;
				FormBrowseDynamic.GridKeyUp_F1 gridKeyUpF11 = null;
				do
				{
					gridKeyUpF11 = gridKeyUpF1;
					gridKeyUpF1 = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_F1>(ref this._f1, (FormBrowseDynamic.GridKeyUp_F1)Delegate.Remove(gridKeyUpF11, value), gridKeyUpF1);
				}
				while (gridKeyUpF1 != gridKeyUpF11);
			}
		}

		/// <summary>
		/// Ctrl+R handlers. They run after the grid's sort list is cleared, and the first record is
		/// reselected after them.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_R
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlR;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlR, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlR;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlR, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
		}

		/// <summary>
		/// Raised on key down of Ctrl+F5 with either Ctrl key; that press then suppresses the plain
		/// F5 handler on release.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_F5
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF5;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF5, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF5;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF5, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
		}

		/// <summary>
		/// Raised on key down of Ctrl+F6; the following F6 release is then ignored.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_F6
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF6;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF6, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF6;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF6, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
		}

		/// <summary>
		/// Raised on key down of Ctrl+F10; the following F10 release is then ignored.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_F10
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF10;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF10, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF10;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF10, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
		}

		/// <summary>
		/// Raised on key down of Ctrl+F12; the following F12 release is then ignored.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_F12
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF12;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF12, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR = this._ctrlF12;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLR1 = null;
				do
				{
					gridKeyUpCTRLR1 = gridKeyUpCTRLR;
					gridKeyUpCTRLR = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlF12, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLR1, value), gridKeyUpCTRLR);
				}
				while (gridKeyUpCTRLR != gridKeyUpCTRLR1);
			}
		}

		/// <summary>
		/// Ctrl+L handlers. After them, the first record becomes active on a background dispatcher
		/// pass.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_CTRL_R CTRL_L
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLL = this._ctrlL;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLL1 = null;
				do
				{
					gridKeyUpCTRLL1 = gridKeyUpCTRLL;
					gridKeyUpCTRLL = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlL, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Combine(gridKeyUpCTRLL1, value), gridKeyUpCTRLL);
				}
				while (gridKeyUpCTRLL != gridKeyUpCTRLL1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLL = this._ctrlL;
				FormBrowseDynamic.GridKeyUp_CTRL_R gridKeyUpCTRLL1 = null;
				do
				{
					gridKeyUpCTRLL1 = gridKeyUpCTRLL;
					gridKeyUpCTRLL = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_CTRL_R>(ref this._ctrlL, (FormBrowseDynamic.GridKeyUp_CTRL_R)Delegate.Remove(gridKeyUpCTRLL1, value), gridKeyUpCTRLL);
				}
				while (gridKeyUpCTRLL != gridKeyUpCTRLL1);
			}
		}

		/// <summary>
		/// The subscriber must load data for the given select and join before ReLoadTemplate
		/// continues. Without one, the new layout is built over the old table.
		/// </summary>
		public event FormBrowseDynamic.GridReLoadDataSource ReLoadDataSource
		{
			add
			{
				FormBrowseDynamic.GridReLoadDataSource gridReLoadDataSource = this._reLoadDataSource;
				FormBrowseDynamic.GridReLoadDataSource gridReLoadDataSource1 = null;
				do
				{
					gridReLoadDataSource1 = gridReLoadDataSource;
					gridReLoadDataSource = Interlocked.CompareExchange<FormBrowseDynamic.GridReLoadDataSource>(ref this._reLoadDataSource, (FormBrowseDynamic.GridReLoadDataSource)Delegate.Combine(gridReLoadDataSource1, value), gridReLoadDataSource);
				}
				while (gridReLoadDataSource != gridReLoadDataSource1);
			}
			remove
			{
				FormBrowseDynamic.GridReLoadDataSource gridReLoadDataSource = this._reLoadDataSource;
				FormBrowseDynamic.GridReLoadDataSource gridReLoadDataSource1 = null;
				do
				{
					gridReLoadDataSource1 = gridReLoadDataSource;
					gridReLoadDataSource = Interlocked.CompareExchange<FormBrowseDynamic.GridReLoadDataSource>(ref this._reLoadDataSource, (FormBrowseDynamic.GridReLoadDataSource)Delegate.Remove(gridReLoadDataSource1, value), gridReLoadDataSource);
				}
				while (gridReLoadDataSource != gridReLoadDataSource1);
			}
		}

		/// <summary>
		/// Raised once per Loaded, after FormBrowse_Loaded, for callers that fill the grid late.
		/// </summary>
		public event FormBrowseDynamic.GetData getdata
		{
			add
			{
				FormBrowseDynamic.GetData getDatum = this._getData;
				FormBrowseDynamic.GetData getDatum1 = null;
				do
				{
					getDatum1 = getDatum;
					getDatum = Interlocked.CompareExchange<FormBrowseDynamic.GetData>(ref this._getData, (FormBrowseDynamic.GetData)Delegate.Combine(getDatum1, value), getDatum);
				}
				while (getDatum != getDatum1);
			}
			remove
			{
				FormBrowseDynamic.GetData getDatum = this._getData;
				FormBrowseDynamic.GetData getDatum1 = null;
				do
				{
					getDatum1 = getDatum;
					getDatum = Interlocked.CompareExchange<FormBrowseDynamic.GetData>(ref this._getData, (FormBrowseDynamic.GetData)Delegate.Remove(getDatum1, value), getDatum);
				}
				while (getDatum != getDatum1);
			}
		}

		/// <summary>
		/// While subscribed, all per-key handlers of GrdBrowse_KeyUp stop firing, though the Ctrl
		/// handlers of PreviewKeyDown still run.
		/// </summary>
		public event FormBrowseDynamic.GridKeyUp_All KeyUp_All
		{
			add
			{
				FormBrowseDynamic.GridKeyUp_All gridKeyUpAll = this._keyUpAll;
				FormBrowseDynamic.GridKeyUp_All gridKeyUpAll1 = null;
				do
				{
					gridKeyUpAll1 = gridKeyUpAll;
					gridKeyUpAll = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_All>(ref this._keyUpAll, (FormBrowseDynamic.GridKeyUp_All)Delegate.Combine(gridKeyUpAll1, value), gridKeyUpAll);
				}
				while (gridKeyUpAll != gridKeyUpAll1);
			}
			remove
			{
				FormBrowseDynamic.GridKeyUp_All gridKeyUpAll = this._keyUpAll;
				FormBrowseDynamic.GridKeyUp_All gridKeyUpAll1 = null;
				do
				{
					gridKeyUpAll1 = gridKeyUpAll;
					gridKeyUpAll = Interlocked.CompareExchange<FormBrowseDynamic.GridKeyUp_All>(ref this._keyUpAll, (FormBrowseDynamic.GridKeyUp_All)Delegate.Remove(gridKeyUpAll1, value), gridKeyUpAll);
				}
				while (gridKeyUpAll != gridKeyUpAll1);
			}
		}

		/// <summary>
		/// Raised at the end of ReLoadTemplate so the caller can reapply its own settings to the
		/// rebuilt layout.
		/// </summary>
		public event FormBrowseDynamic.GridLoadTemplate LoadTemplate
		{
			add
			{
				FormBrowseDynamic.GridLoadTemplate gridLoadTemplate = this._loadTemplate;
				FormBrowseDynamic.GridLoadTemplate gridLoadTemplate1 = null;
				do
				{
					gridLoadTemplate1 = gridLoadTemplate;
					gridLoadTemplate = Interlocked.CompareExchange<FormBrowseDynamic.GridLoadTemplate>(ref this._loadTemplate, (FormBrowseDynamic.GridLoadTemplate)Delegate.Combine(gridLoadTemplate1, value), gridLoadTemplate);
				}
				while (gridLoadTemplate != gridLoadTemplate1);
			}
			remove
			{
				FormBrowseDynamic.GridLoadTemplate gridLoadTemplate = this._loadTemplate;
				FormBrowseDynamic.GridLoadTemplate gridLoadTemplate1 = null;
				do
				{
					gridLoadTemplate1 = gridLoadTemplate;
					gridLoadTemplate = Interlocked.CompareExchange<FormBrowseDynamic.GridLoadTemplate>(ref this._loadTemplate, (FormBrowseDynamic.GridLoadTemplate)Delegate.Remove(gridLoadTemplate1, value), gridLoadTemplate);
				}
				while (gridLoadTemplate != gridLoadTemplate1);
			}
		}

		/// <summary>
		/// Created with the wrapper. The empty constructor attaches its Loaded, DataSourceChanged
		/// and KeyUp handlers.
		/// </summary>
		public FrmBrowse frmBrw = new FrmBrowse();

		/// <summary>
		/// When false, frmBrw_Loaded adds no voucher drill-down to F3, and single-click drill-down
		/// is skipped.
		/// </summary>
		public bool AllowModifyVoucher = true;

		/// <summary>
		/// Set on every PreviewKeyDown in the window and reset on each KeyUp. F3 fires only when it
		/// is set, so a release without a press in this window is ignored.
		/// </summary>
		public bool KeyDownMe = false;

		/// <summary>
		/// Column list for the data query, from the select_cols column of dynamicreport or from the
		/// column and template dialogs. It is passed to ReLoadDataSource.
		/// </summary>
		public string SelectedFields = "";

		/// <summary>
		/// Join text paired with SelectedFields, read from join_clauses or returned by the dialogs.
		/// </summary>
		public string JoinClause = "";

		public int M_LOAD_FRAME_TYPE = 0;

		/// <summary>
		/// Cached by the btnEdit property after the first successful FindName.
		/// </summary>
		private Button _btnEdit = null;

		private Button _btnDetail = null;

		/// <summary>The template read at start is a VND one (dynamicreport.mau 0), not a foreign-currency one.</summary>
		public bool IsMauVND = true;

		/// <summary>
		/// Builds no layout and reads no template: the caller sets ObrowseView and BrowseFields
		/// and calls InitFormBrowse.
		/// </summary>
		public FormBrowseDynamic()
		{
			// With false here, BrowseHelper.UpdateVisibleMaNt0 runs on each data source change
			// until a caller sets VisibleMaNt0.
			this.VisibleMaNt0 = false;
			// Most setup waits for Loaded, because the data source and the caller's key handlers
			// must be in place by then.
			this.frmBrw.Loaded += new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.GrdBrowse.DataSourceChanged += new BasicGridView.ExEvent(this.GrdBrowse_DataSourceChanged);
			this.frmBrw.KeyUp += new KeyEventHandler(this.GrdBrowse_KeyUp);
		}

		/// <summary>
		/// Passes the global StartupBase.SysObj on to the three-argument constructor.
		/// </summary>
		public FormBrowseDynamic(string _procedure, string _ten_bang) : this(StartupBase.SysObj, _procedure, _ten_bang) { }

		/// <summary>
		/// The column list with the least columns added when missing: "a.ma_vt, b.ten_vt" and
		/// {"stt_rec"} give "a.ma_vt, b.ten_vt,stt_rec". A column counts as present by its name
		/// after any table prefix or alias.
		/// </summary>
		public static string AddIfNotExist(string selectedFields, string[] least)
		{
			string result = selectedFields ?? "";
			// Builds the bare names already in the list. "sum(a.t_tien) AS tong" gives "tong"
			// (text after the last " as ", found case-insensitively), and "[b].[ten_vt]" gives
			// "ten_vt" (text after the last dot, brackets trimmed). Names are lower-cased, so
			// matching ignores case.
			var present = result.Split(',').Select(x => x.Trim()).Where(x => x != "").Select(x =>
			{
				string name = x;
				int asAt = name.ToLower().LastIndexOf(" as ");
				if (asAt >= 0) name = name.Substring(asAt + 4);
				name = name.Substring(name.LastIndexOf('.') + 1);
				return name.Trim().Trim('[', ']').ToLower();
			}).ToList();
			// A null array counts as empty, and blank entries are skipped. Adding each new name to
			// present keeps duplicates inside least, such as "stt_rec" and "STT_REC", from being
			// appended twice.
			foreach (string field in least ?? new string[0])
				if (field.Trim() != "" && !present.Contains(field.Trim().ToLower()))
				{
					// An empty or blank selection gets the field alone, without a leading comma.
					result = result.Trim() == "" ? field.Trim() : result + "," + field.Trim();
					present.Add(field.Trim().ToLower());
				}
			return result;
		}

		/// <summary>Shows or hides a column of the grid.</summary>
		public void SetFieldVisibility(string fieldName, bool visible)
		{
			// Does nothing before a layout exists. Only the first field layout is searched, and
			// names match exactly, with case.
			if (this.DataGrid.FieldLayouts.Count == 0) return;
			Field field = this.DataGrid.FieldLayouts[0].Fields.FirstOrDefault(f => f.Name == fieldName);
			if (field != null) field.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public FormBrowseDynamic(SysObject SysObj, string _procedure, string _ten_bang) : this()
		{
			// Runs the template lookup and toolbar setup on top of the event wiring done by the
			// empty constructor.
			this.InitComponents(_procedure, _ten_bang);
		}

		/// <summary>
		/// Reads the template of _procedure and adds the column and template buttons: the work of
		/// the three-argument constructor, for a browse made with the empty one.
		/// </summary>
		public void InitComponents(string _procedure, string _ten_bang)
		{
			// Static fields: a second browse initialised later overwrites these for every
			// instance, and ReloadBrowse and UpdateSumaryFields read them back.
			FormBrowseDynamic.procedure = _procedure;
			FormBrowseDynamic.ten_bang = _ten_bang;
			// KeyUp is hooked on the whole window rather than only the grid (by the empty
			// constructor), so function keys work wherever focus sits inside it.
			// One dynamicreport row is picked for this procedure and language. A layout the
			// current user saved (matched through dmbcuser) sorts first via ISNULL(b.id, -1) DESC;
			// otherwise the row with the highest [default] wins. @procedure and @user are compared
			// with LIKE, so % and _ in them act as wildcards.
			string str = string.Concat("select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id", "\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC");
			SqlCommand sqlCommand = new SqlCommand(str);
			sqlCommand.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
			sqlCommand.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
			// The user name comes from the first row of the global user table, which must have at
			// least one row.
			sqlCommand.Parameters.Add("@user", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
			DataTable item = Sql.ExcuteReader(sqlCommand).Tables[0];
            // With no matching row, SelectedFields, JoinClause and BrowseFields keep their earlier
            // values, which start as empty strings for a new instance.
            if (item.Rows.Count >= 1)
			{
				int num = 0;
				DataRow row = item.Rows[0];
				for (int i = 0; i < item.Rows.Count; i++)
				{
					if (Convert.ToInt16(row["default"]) == 0)
					{
						num = i;
					}
				}
				// The row fills the three layout strings. Nothing is rebuilt here; ShowDialog or
				// InitFormBrowse lays out the grid later.
				this.SelectedFields = row["select_cols"].ToString();
				this.JoinClause = row["join_clauses"].ToString();
				this.BrowseFields = row["browse"].ToString();
				// The mau column is optional. When it is absent, IsMauVND keeps its current value.
				if (row.Table.Columns.Contains("mau")) this.IsMauVND = row["mau"].ToString().Trim() == "0";
			}
			// Without a tbReport toolbar, the column and template buttons are not added.
			ToolBar toolBar = this.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
			if (toolBar != null)
			{
				ToolBarButton toolBarButton = new ToolBarButton()
				{
					Text = (StartupBase.M_LAN.Equals("V") ? "Chọn cột" : "Select columns")
				};
				toolBarButton.Name = "btnSelectCol";
				toolBarButton.ImagePath = "Images\\PreView.png";
				toolBarButton.BorderBrush = null;
				toolBarButton.Click += new RoutedEventHandler(this.btnF11_Click);
				// The two buttons go in at positions 4 and 5. ItemCollection.Insert needs at least
				// four items already in the toolbar, or it throws.
				toolBar.Items.Insert(4, toolBarButton);
				ToolBarButton toolBarButton1 = new ToolBarButton()
				{
					Text = (StartupBase.M_LAN.Equals("V") ? "Mẫu" : "Select template")
				};
				toolBarButton1.Name = "btnTemplate";
				toolBarButton1.ImagePath = "Images\\Copy.png";
				toolBarButton1.BorderBrush = null;
				toolBarButton1.Click += new RoutedEventHandler(this.btnTemplate_Click);
				toolBar.Items.Insert(5, toolBarButton1);
			}
		}

		/// <summary>
		/// Rebuilds the browse string from the grid's current state, so the template dialog sees
		/// live widths, sums and sort or group order. For example, "t_tien:Amount:120:S", with the
		/// column now 150.4 wide, a Sum summary and no sort, becomes "t_tien:Amount:150:S".
		/// </summary>
		private void btnTemplate_Click(object sender, RoutedEventArgs e)
		{
			string browseFields = this.BrowseFields;
			string[] chrArray = new string[] { ";" };
			string[] strArrays = browseFields.Split(chrArray, StringSplitOptions.None);
			for (int i = 0; i < (int)strArrays.Length; i++)
			{
				string str = strArrays[i];
				string str1 = str;
				string[] strArrays1 = new string[1];
				strArrays1[0] = ":";
				string[] strArrays2 = str1.Split(strArrays1, StringSplitOptions.None);
				for (int j = 0; j < (int)strArrays2.Length; j++)
				{
					// Any part that parses as a number is taken as a width and replaced with the
					// rendered width of the field named by the first part, rounded to 0 decimals.
					// In the example, 120 becomes "150".
					if (decimal.TryParse(strArrays2[j], out decimal num))
					{
						strArrays2[j] = SysFunc.Round(this.frmBrw.oBrowse.FieldLayouts[0].Fields[strArrays2[0]].CellWidthResolved, 0).ToString();
					}
					else if (strArrays2[j].Equals("S") || strArrays2[j].Equals("AVERAGE") || strArrays2[j].Equals("MAX") || strArrays2[j].Equals("MIN") || strArrays2[j].Equals("COUNT") || strArrays2[j].Contains("ORDER") || strArrays2[j].Contains("GROUP="))
					{
						// Old summary, ORDER and GROUP= parts are blanked to " ". Joining then
						// gives "t_tien:Amount:150: ", and removing ": " drops them, so they can
						// be rebuilt from the grid below.
						strArrays2[j] = " ";
					}
				}
				str = string.Join(":", strArrays2, 0, (int)strArrays2.Length);
				str = str.Replace(": ", "");
				string str2 = "";
				foreach (SummaryDefinition summaryDefinition in this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions)
				{
					// Summaries are taken only for this entry's field, and none when the entry
					// still carries an ":S=" part. In the example, the Sum summary on t_tien
					// appends ":S".
					if (!(summaryDefinition.SourceFieldName == strArrays2[0]) || str.Contains(":S="))
					{
						continue;
					}
					if (summaryDefinition.Calculator == SummaryCalculator.Sum)
					{
						str2 = string.Concat(str2, ":S");
					}
					else if (summaryDefinition.Calculator == SummaryCalculator.Average)
					{
						str2 = string.Concat(str2, ":AVERAGE");
					}
					else if (summaryDefinition.Calculator == SummaryCalculator.Maximum)
					{
						str2 = string.Concat(str2, ":MAX");
					}
					else if (summaryDefinition.Calculator == SummaryCalculator.Minimum)
					{
						str2 = string.Concat(str2, ":MIN");
					}
					else if (summaryDefinition.Calculator == SummaryCalculator.Count)
					{
						str2 = string.Concat(str2, ":COUNT");
					}
				}
				str = string.Concat(str, str2);
				string str3 = "";
				int num1 = 0;
				// Finds the field's position in the sort list. A sorted field gets ":ORDER", and a
				// grouped one also gets its position, so the second sorted entry grouped gives
				// ":ORDER:GROUP=1".
				while (num1 < this.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Count)
				{
					FieldSortDescription item = this.frmBrw.oBrowse.FieldLayouts[0].SortedFields[num1];
					if (!(item.FieldName == strArrays2[0]))
					{
						num1++;
					}
					else
					{
						str3 = ":ORDER";
						if (item.IsGroupBy)
						{
							str3 = string.Concat(str3, ":GROUP=", num1.ToString());
						}
						break;
					}
				}
				str = string.Concat(str, str3);
				strArrays[i] = str;
			}
			string str4 = string.Join(";", strArrays, 0, (int)strArrays.Length);
			// The dialog gets the current select, join and the rebuilt string, and may return a
			// different template in the same three properties.
			FormManageTemplateColumns _select = new FormManageTemplateColumns()
			{
				_select = this.SelectedFields,
				_join = this.JoinClause,
				_vbrowse = str4
            };
			_select.ShowDialog();

			// Stored whatever the dialog returned, even when nothing else changes.
			FormBrowseDynamic.idtemplate = _select._id;
			// A different browse string means another template was picked. Its select and join
			// replace the current ones, and the grid is refilled and rebuilt.
			if (!string.IsNullOrEmpty(_select._vbrowse) && !str4.Equals(_select._vbrowse))
			{
				this.SelectedFields = _select._select;
				this.JoinClause = _select._join;
				this.ReLoadTemplate(_select._vbrowse, _select._select, _select._join);
				return;
			}
			// Same string: nothing is reloaded, and both branches only store the rebuilt string as
			// BrowseFields. After a save, the dialog's isSave flag is reset.
			if (!string.IsNullOrEmpty(_select._vbrowse) && str4.Equals(_select._vbrowse))
			{
				if (_select.isSave)
				{
					this.BrowseFields = str4;
					_select.isSave = false;
					return;
				}
				if (_select.isSelectFunction)
				{
					this.BrowseFields = _select._vbrowse;
				}
			}
		}

		/// <summary>
		/// Opens the column chooser with the current browse string. Nothing changes unless the user
		/// confirms (isOk); then the new select, join and browse strings refill and rebuild the
		/// grid.
		/// </summary>
		private void btnF11_Click(object sender, RoutedEventArgs e)
		{
			FrmSelectColumn frmSelectColumn = new FrmSelectColumn()
			{
				lstColumnUsed = this.BrowseFields
			};
			frmSelectColumn.ShowDialog();

			if (!frmSelectColumn.isOk)
			{
				return;
			}
			this.SelectedFields = frmSelectColumn._select;
			this.JoinClause = frmSelectColumn._join;
			this.BrowseFields = frmSelectColumn._vbrowse;
			this.ReLoadTemplate(frmSelectColumn._vbrowse, frmSelectColumn._select, frmSelectColumn._join);
		}

		/// <summary>
		/// Order matters: BrowseFields must hold the new string before InitFormBrowse reads it, and
		/// ReLoadDataSource must refill the table before the fields are laid out over it.
		/// LoadTemplate comes last, so its handlers see the finished layout.
		/// </summary>
		private void ReLoadTemplate(string _vbrowse, string _select, string _join)
		{
			this.BrowseFields = _vbrowse;
			if (this._reLoadDataSource != null)
			{
				this._reLoadDataSource(_select, _join);
			}
			this.InitFormBrowse();
			if (this._loadTemplate != null)
			{
				this._loadTemplate(_vbrowse, _select, _join);
			}
		}

		/// <summary>
		/// Looked up by name on first use and cached. A failed lookup is not cached, so it is
		/// retried on the next read.
		/// </summary>
		private Button btnEdit
		{
			get
			{
				if (this._btnEdit != null)
				{
					return this._btnEdit;
				}
				this._btnEdit = this.frmBrw.ToolBar.FindName("btnEdit") as Button;
				return this._btnEdit;
			}
		}

		private Button btnDetail
		{
			get
			{
				if (this._btnDetail != null)
				{
					return this._btnDetail;
				}
				this._btnDetail = this.frmBrw.ToolBar.FindName("btnDetail") as Button;
				return this._btnDetail;
			}
		}

		/// <summary>
		/// Reads the same dynamicreport row as InitComponents for the current static procedure and
		/// rebuilds the grid from it. With no row, the current strings are reused, so the grid is
		/// rebuilt with its present layout.
		/// </summary>
		public void ReloadBrowse()
		{
			string str = string.Concat("select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id", "\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC");
			SqlCommand sqlCommand = new SqlCommand(str);
			sqlCommand.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
			sqlCommand.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
			sqlCommand.Parameters.Add("@user", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
			DataTable item = Sql.ExcuteReader(sqlCommand).Tables[0];
            string selectedFields = this.SelectedFields;
			string browseFields = this.BrowseFields;
			string joinClause = this.JoinClause;
			if (item.Rows.Count >= 1)
			{
				int num = 0;
				DataRow row = item.Rows[0];
				for (int i = 0; i < item.Rows.Count; i++)
				{
					if (Convert.ToInt16(row["default"]) == 0)
					{
						num = i;
					}
				}
				selectedFields = row["select_cols"].ToString();
				joinClause = row["join_clauses"].ToString();
				browseFields = row["browse"].ToString();
			}
			// Only BrowseFields is stored by ReLoadTemplate. The read select and join go to
			// ReLoadDataSource and LoadTemplate, while SelectedFields and JoinClause keep their
			// values.
			this.ReLoadTemplate(browseFields, selectedFields, joinClause);
			// Rechecked after the rebuild because refilling the data may have changed the record
			// count.
			this.btnEdit.IsEnabled = (this._f3 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
			this.btnDetail.IsEnabled = (this._f5 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
		}

		private void frmBrw_Loaded(object sender, RoutedEventArgs e)
		{
			BrowseHelper.LoadedBrowse(frmBrw.oBrowse);
			frmBrw.Unloaded += new RoutedEventHandler(frmBrw_Unloaded);
			// Voucher drill-down goes on F3 only when the table supports it and AllowModifyVoucher
			// is set. It is appended after any caller handlers and makes btnEdit count as
			// available.
			if (BrowseHelper.CanDrillDown((frmBrw.GrdBrowse.DataSource as System.Data.DataView).Table))
			{
				if (AllowModifyVoucher)
					_f3 += delegate(object s, EventArgs a)
					{
						BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
					};
			}
			// Evaluated after the drill-down handler may have been added, so that handler alone
			// can enable the button.
			btnEdit.IsEnabled = (_f3 == null ? false : frmBrw.GrdBrowse.Records.Count > 0);
			btnDetail.IsEnabled = (_f5 == null ? false : frmBrw.GrdBrowse.Records.Count > 0);
			// These buttons are disabled when their handler is missing at load time; nothing in
			// this class turns them back on if a handler is added later.
			if (_f7 == null) (frmBrw.ToolBar.FindName("btnPrint") as Button).IsEnabled = false;
			if (_f11 == null) (frmBrw.ToolBar.FindName("btnOption") as Button).IsEnabled = false;
			if (_ctrlR == null) (frmBrw.ToolBar.FindName("btnRefresh") as Button).IsEnabled = false;
			if (_ctrlL == null) (frmBrw.ToolBar.FindName("btnFilter") as Button).IsEnabled = false;
			// The first row is selected and focused on a background dispatcher pass, after the
			// grid has generated its records.
			if (frmBrw.GrdBrowse.Records.Count > 0)
				frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
					  {
						  frmBrw.GrdBrowse.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
						  frmBrw.GrdBrowse.Focus();
					  }));
			// Keyboard and mouse handlers are attached here rather than in the constructor;
			// frmBrw_Unloaded detaches them.
			frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
			frmBrw.GrdBrowse.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(GrdBrowse_MouseDoubleClick);
			frmBrw.GrdBrowse.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.GrdBrowse_PreviewMouseLeftButtonUp);
			frmBrw.UpdateLayout();
			if (this._formBrowseLoaded != null)
			{
				RoutedEventArgs routedEventArg = new RoutedEventArgs();
				this._formBrowseLoaded(sender, routedEventArg);
			}
			if (this._getData != null)
			{
				this._getData();
			}
			// Columns may be reordered only within their row. Fixing stays off unless some field
			// shows its fixed button, in which case fixing to the near edge is allowed.
			this.DataGrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
			this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
			for (int i = 0; i < this.frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
			{
				if (this.frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
				{
					this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
					break;
				}
			}
			// The language is applied on a background pass. It is applied again in the next pass,
			// after SetActiveRecord picks a row when none is active yet.
			frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frmBrw.ChangeLanguage()));
			frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
			{
				if (this.frmBrw.GrdBrowse.ActiveRecord == null)
					this.SetActiveRecord();
				this.frmBrw.ChangeLanguage();
			}));
		}

		/// <summary>
		/// Detaches the Loaded, keyboard and mouse handlers. The KeyUp and DataSourceChanged
		/// handlers from the constructor stay attached.
		/// </summary>
		private void frmBrw_Unloaded(object sender, RoutedEventArgs e)
		{
			frmBrw.Loaded -= new RoutedEventHandler(this.frmBrw_Loaded);
			frmBrw.PreviewKeyDown -= new KeyEventHandler(this.frmBrw_PreviewKeyDown);
			frmBrw.GrdBrowse.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.GrdBrowse_MouseDoubleClick);
			frmBrw.GrdBrowse.PreviewMouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(this.GrdBrowse_PreviewMouseLeftButtonUp);
			frmBrw.Loaded -= new RoutedEventHandler(this.frmBrw_Loaded);
			// The window reference is cleared on a later background pass, after the Unloaded
			// handling of this pass has finished.
			frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
			{
				this.frmBrw = null;
			}));
		}

		/// <summary>
		/// Runs on every data source change, so a new view with no rows disables edit and detail at
		/// once.
		/// </summary>
		private void GrdBrowse_DataSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.btnEdit.IsEnabled = (this._f3 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
			this.btnDetail.IsEnabled = (this._f5 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
			if (!this.VisibleMaNt0)
			{
				BrowseHelper.UpdateVisibleMaNt0((DataView)this.frmBrw.GrdBrowse.DataSource);
			}
		}

		private void GrdBrowse_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Any KeyUp_All subscriber gets the key and turns off all of the per-key dispatch
			// below. Only KeyDownMe is reset on this path; IsCtrlKey is left as it is.
			if (this._keyUpAll != null)
			{
				this._keyUpAll(this, e);
				this.KeyDownMe = false;
				return;
			}
			// Each case calls its handler only when one is attached; keys without a case fall to
			// default and only reset the flags.
			switch (e.Key)
			{
				case Key.Escape:
					if (this._esc != null)
					{
						this._esc(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F1:
					if (this._f1 != null)
					{
						this._f1(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F2:
					if (this._f2 != null)
					{
						this._f2(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F3:
					if (this._f3 != null && this.KeyDownMe)
					{
						// F3 and F7 are marked handled so the released key doesn't also reach
						// other handlers up the tree.
						e.Handled = true;
						this._f3(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F4:
					if (this._f4 != null)
					{
						this._f4(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F5:
					// F5, F6, F10 and F12 check IsCtrlKey because their Ctrl forms were already
					// dispatched on key down.
					if (this._f5 != null && !this.IsCtrlKey)
					{
						this._f5(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F6:
					if (this._f6 != null && !this.IsCtrlKey)
					{
						this._f6(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F7:
					if (this._f7 != null)
					{
						e.Handled = true;
						this._f7(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F8:
					if (this._f8 != null)
					{
						this._f8(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F9:
					if (this._f9 != null)
					{
						this._f9(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F10:
					if (this._f10 != null && !this.IsCtrlKey)
					{
						this._f10(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F11:
					if (this._f11 != null)
					{
						this._f11(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				case Key.F12:
					if (this._f12 != null && !this.IsCtrlKey)
					{
						this._f12(this, new EventArgs());
						break;
					}
					else
					{
						break;
					}
				default:
					{
						break;
					}
			}
			// Both flags are cleared after every key under normal dispatch, so each release uses
			// only the state left by the press just before it.
			this.IsCtrlKey = false;
			this.KeyDownMe = false;
		}

		private void ExportToExcel()
		{
			// Any non-null result from the ExportPermission call cancels the export before a
			// dialog is shown.
			if (Call.Method("WELTALOR.WELTALOR", "ExportPermission", null, new object[] { StartupBase.Menu_Id }) != null)
			{
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			// The suggested name is the window title with characters that are awkward in file
			// names replaced by '_', passed through SysFunc.Cat_Dau, dots replaced, and the
			// current date added in brackets with '/' turned into '-'.
			string str = SysFunc.Cat_Dau(this.frmBrw.Title.Trim().Replace(':', '_').Replace('/', '_').Replace('<', '_').Replace('=', '_').Replace('\"', '_'));
			saveFileDialog.FileName = string.Concat(str.Replace('\"', '_').Replace(".", "_"), " (", DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-"), ")");
			// The .xls choice is offered only when the view fits the old sheet limits of 65536
			// rows and 256 columns, or when the source is not a DataView. Larger views can be
			// saved only as .xlsx.
			if (!(this.frmBrw.oBrowse.DataSource is System.Data.DataView) || (this.frmBrw.oBrowse.DataSource as System.Data.DataView).Count <= 65536 && (this.frmBrw.oBrowse.DataSource as System.Data.DataView).Table.Columns.Count <= 256)
			{
				saveFileDialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
			}
			else
			{
				saveFileDialog.Filter = "Excel 2007|*.xlsx";
			}
			saveFileDialog.Title = "Save a file";
			if (!saveFileDialog.ValidateNames)
			{
				saveFileDialog.FileName = "";
			}
			bool? nullable = saveFileDialog.ShowDialog();
			// Exports only when the dialog returned true and a name is set; cancelling leaves the
			// grid untouched.
			if ((nullable.GetValueOrDefault() ? nullable.HasValue : false) && !string.IsNullOrEmpty(saveFileDialog.FileName))
			{
				GridViewExporter gridViewExporter = new GridViewExporter();
				gridViewExporter.Export(this.frmBrw.oBrowse, saveFileDialog.FileName, false, StartupBase.SysObj);
			}
			// Runs whether or not a file was written, putting the process working directory back
			// to the application path after the dialog.
			System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);
		}

		/// <summary>
		/// Adds a live summary per field, which the grid computes with the given calculator and
		/// shows with stringFormat.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
		{
			for (int i = 0; i < (int)fieldNames.Length; i++)
			{
				this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition()
				{
					SourceFieldName = fieldNames[i],
					StringFormat = stringFormat,
					Calculator = kindSum
				});
			}
		}

		/// <summary>
		/// Adds summaries whose text is computed once, now, from the rows of the current view with
		/// a filter expression, and shown through ValueSummaryCalculator. filter gives one
		/// expression per field or a single shared one; for any other length, or without a data
		/// source, nothing is added.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
		{
			if ((this.DataGrid.DataSource != null || this.ObrowseView != null) && ((int)fieldNames.Length == (int)filter.Length || (int)filter.Length == 1))
			{
				System.Data.DataView dataSource = this.DataGrid.DataSource as System.Data.DataView;
				for (int i = 0; i < (int)fieldNames.Length; i++)
				{
					string str = string.Empty;
					if ((int)filter.Length != 1)
					{
						str = filter[i];
					}
					else
					{
						str = filter[0];
					}
					string str1 = string.Empty;
					// Picks the aggregate by calculator name. For example, Sum over t_tien with
					// filter "ma_kh = 'A'" runs Compute("Sum(t_tien)", "ma_kh = 'A'"). When no row
					// matches, DBNull becomes 0 before formatting. Calculators other than these
					// five leave the text empty.
					string name = kindSum.Name;
					if (name != null)
					{
						if (name == "Sum")
						{
							object obj = (dataSource.ToTable().Compute(string.Concat("Sum(", fieldNames[i], ")"), str) != DBNull.Value ? dataSource.ToTable().Compute(string.Concat("Sum(", fieldNames[i], ")"), str) : 0);
							str1 = Convert.ToDouble(obj).ToString(stringFormat);
						}
						else if (name == "Average")
						{
							object obj1 = (dataSource.ToTable().Compute(string.Concat("Avg(", fieldNames[i], ")"), str) != DBNull.Value ? dataSource.ToTable().Compute(string.Concat("Avg(", fieldNames[i], ")"), str) : 0);
							str1 = Convert.ToDouble(obj1).ToString(stringFormat);
						}
						else if (name == "Count")
						{
							object obj2 = (dataSource.ToTable().Compute(string.Concat("Count(", fieldNames[i], ")"), str) != DBNull.Value ? dataSource.ToTable().Compute(string.Concat("Count(", fieldNames[i], ")"), str) : 0);
							str1 = Convert.ToDouble(obj2).ToString(stringFormat);
						}
						else if (name == "Maximum")
						{
							object obj3 = (dataSource.ToTable().Compute(string.Concat("Max(", fieldNames[i], ")"), str) != DBNull.Value ? dataSource.ToTable().Compute(string.Concat("Max(", fieldNames[i], ")"), str) : 0);
							str1 = Convert.ToDouble(obj3).ToString(stringFormat);
						}
						else if (name == "Minimum")
						{
							object obj4 = (dataSource.ToTable().Compute(string.Concat("Min(", fieldNames[i], ")"), str) != DBNull.Value ? dataSource.ToTable().Compute(string.Concat("Min(", fieldNames[i], ")"), str) : 0);
							str1 = Convert.ToDouble(obj4).ToString(stringFormat);
						}
					}
					// The computed text is stored as the summary's StringFormat, so the summary
					// shows a fixed value that does not follow later filtering.
					this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition()
					{
						SourceFieldName = fieldNames[i],
						StringFormat = str1,
						Calculator = new ValueSummaryCalculator()
					});
				}
			}
		}

		/// <summary>
		/// Shows given values as summaries. value gives one entry per field or a single shared one;
		/// for any other length, nothing is added.
		/// </summary>
		public void AddValueSummary(string[] fieldNames, string[] value)
		{
			if ((int)fieldNames.Length == (int)value.Length || (int)value.Length == 1)
			{
				for (int i = 0; i < (int)fieldNames.Length; i++)
				{
					string empty = string.Empty;
					if ((int)value.Length != 1)
					{
						empty = value[i];
					}
					else
					{
						empty = value[0];
					}
					string str = string.Empty;
					// The first matching field's Tag is used as a format string.
					System.Collections.Generic.List<object> list = (
						from p in this.frmBrw.oBrowse.FieldLayouts[0].Fields
						where p.Name == fieldNames[i]
						select p into p
						select p.Tag).ToList<object>();
					decimal num = new decimal(0);
					// A numeric value with a Tag is formatted through it: Tag "{0:N0}" and value
					// "1234567" give "1,234,567" in a culture with comma grouping. Without a Tag,
					// or for a non-numeric value, the raw value is shown.
					this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition()
					{
						SourceFieldName = fieldNames[i],
						StringFormat = (list.Count == 0 ? empty : (list[0] == null ? empty : (decimal.TryParse(empty, out num) ? string.Format(list[0].ToString(), num) : empty))),
						Calculator = new ValueSummaryCalculator()
					});
				}
			}
		}

		public delegate void Form_Loaded(object sender, System.EventArgs e);

		public delegate void GridKeyUp_Esc(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F1(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F2(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F3(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F4(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F5(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F6(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F7(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F8(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F9(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F10(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F11(object sender, System.EventArgs e);

		public delegate void GridKeyUp_F12(object sender, System.EventArgs e);

		/// <summary>
		/// Shared by all Ctrl events: CTRL_R, CTRL_F5, CTRL_F6, CTRL_F10, CTRL_F12 and CTRL_L.
		/// </summary>
		public delegate void GridKeyUp_CTRL_R(object sender, System.EventArgs e);

		public delegate void GridKeyUp_All(object sender, System.EventArgs e);

		/// <summary>
		/// Carries the new browse, select and join strings after a layout rebuild.
		/// </summary>
		public delegate void GridLoadTemplate(string vbrowse, string select, string join);

		public delegate void GridReLoadDataSource(string select, string join);

		public delegate void GetData();

		/// <summary>
		/// Uses the default green foreground, not bold.
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue)
		{
			this.SetRowColorByTag(ColumnTag, ArrValue, System.Windows.Media.Color.FromRgb(0, 0x80, 0x40));
		}

		public void SetRowColorByTag(string ColumnTag, string ArrValue, System.Windows.Media.Color color)
		{
			this.SetRowColorByTag(ColumnTag, ArrValue, color, false);
		}

		/// <summary>
		/// Replaces the whole cell area style, so only the triggers of the latest colouring call
		/// are active. ArrValue "1;3" with ColumnTag "status" builds two triggers that colour rows
		/// whose status is 1 or 3 (either match is enough).
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue, System.Windows.Media.Color color, bool IsBold)
		{
			// Save the old style before setting it for possible later restore
			defaultDataRecordCellAreaStyle =
				this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

			// Create a Style for the DataRecordCellArea 
			// and base it on the existing one if one exists.
			Style dynamicStyle =
				new Style(typeof(DataRecordCellArea));

			if (defaultDataRecordCellAreaStyle == null)
				dynamicStyle.BasedOn =
					DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.
						DataRecordCellArea;
			else
				dynamicStyle.BasedOn = defaultDataRecordCellAreaStyle;

			// Bind to the tagged column of the record's data item.
			Binding dataItemBinding = new Binding(@"Record.DataItem." + ColumnTag);
			dataItemBinding.RelativeSource =
				new RelativeSource(RelativeSourceMode.Self);

			// Create a Setter for the Color property for Foreground for the 
			// DataRecordCellArea if the DataTrigger is fired.
			Setter colorSetter = new Setter(DataRecordCellArea.ForegroundProperty,
						new SolidColorBrush(color));



			// Create a Setter for the FontWeight property for Bold for the 
			// DataRecordCellArea if the DataTrigger is fired.
			Setter fontWeightSetter = new Setter(DataRecordCellArea.FontWeightProperty,
				FontWeights.Bold);
			// An empty ArrValue still yields one trigger, for an empty value.
			String[] arrValue = ArrValue.Split(';');
			DataTrigger[] priceDataTriggers = new DataTrigger[arrValue.Length];
			for (int i = 0; i < arrValue.Length; i++)
			{
				// One DataTrigger per value of the tagged column
				priceDataTriggers[i] = new DataTrigger();
				priceDataTriggers[i].Binding = dataItemBinding;
				priceDataTriggers[i].Value = arrValue[i];

				// Add the new Setter objects
				priceDataTriggers[i].Setters.Add(colorSetter);

				// Add the Trigger to the dynamic style
				if (IsBold)
					priceDataTriggers[i].Setters.Add(fontWeightSetter);
				dynamicStyle.Triggers.Add(priceDataTriggers[i]);
			}

			// If the style can't be set, the error is logged and the grid keeps its current style.
			try
			{
				this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = dynamicStyle;
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}

		/// <summary>
		/// Uses a pale green background.
		/// </summary>
		public void SetRowColorByTag2(string ColumnTag, string ArrValue)
		{
			this.SetRowColorByTag2(ColumnTag, ArrValue, System.Windows.Media.Color.FromRgb(224, 242, 224));
		}

		/// <summary>
		/// Builds one MultiDataTrigger, so a row is coloured only when every column matches its
		/// value (all conditions together). ColumnTag "ma_ct;status" with ArrValue "HD1;1" colours
		/// rows with both values. ColumnTag needs at least as many entries as ArrValue.
		/// </summary>
		public void SetRowColorByTag2(string ColumnTag, string ArrValue, System.Windows.Media.Color color)
		{
			// Save the old style before setting it for possible later restore
			defaultDataRecordCellAreaStyle =
				this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;

			// Create a Style for the DataRecordCellArea 
			// and base it on the existing one if one exists.
			Style dynamicStyle =
				new Style(typeof(DataRecordCellArea));

			if (defaultDataRecordCellAreaStyle == null)
				dynamicStyle.BasedOn =
					DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.
						DataRecordCellArea;
			else
				dynamicStyle.BasedOn = defaultDataRecordCellAreaStyle;

			string[] ColumnTagString = ColumnTag.Split(';');
			string[] ArrValueString = ArrValue.Split(';');
			MultiDataTrigger priceDataTriggers = new MultiDataTrigger();
			for (int i = 0; i < ArrValueString.Length; i++)
			{
				Binding dataItemBinding = new Binding(@"Record.DataItem." + ColumnTagString[i]);
				dataItemBinding.RelativeSource =
					new RelativeSource(RelativeSourceMode.Self);
                Condition _condition = new Condition(dataItemBinding, ArrValueString[i]);
				priceDataTriggers.Conditions.Add(_condition);
						
			}
			// Create a Setter for the Color property for Background for the 
			// DataRecordCellArea if the MultiDataTrigger is fired.
			Setter colorSetter = new Setter(DataRecordCellArea.BackgroundProperty,
						new SolidColorBrush(color));
			priceDataTriggers.Setters.Add(colorSetter);

			// Add the Trigger to the dynamic style
			dynamicStyle.Triggers.Add(priceDataTriggers);
			
			try
			{
				this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = dynamicStyle;
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}


		/// <summary>
		/// Puts back the style saved by the latest colouring call.
		/// </summary>
		public void RemoveSetRowColor()
		{
			this.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle=defaultDataRecordCellAreaStyle;
		}

		private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Marks that this window saw the press, which F3 dispatch on release depends on.
			this.KeyDownMe = true;
			// Ctrl+P prints through the F7 handler. IsCtrlKey is set even without a handler.
			if (e.Key == Key.P && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this._f7 != null)
				{
					this._f7(this, new EventArgs());
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}
			if (e.Key == Key.F5 && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this._ctrlF5 != null)
				{
					this._ctrlF5(this, new EventArgs());
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}
			if (e.Key == Key.F6 && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this._ctrlF6 != null)
				{
					this._ctrlF6(this, new EventArgs());
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}
			if (e.Key == Key.F10 && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this._ctrlF10 != null)
				{
					this._ctrlF10(this, new EventArgs());
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}
			if (e.Key == Key.F12 && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this._ctrlF12 != null)
				{
					this._ctrlF12(this, new EventArgs());
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}
			// Ctrl+S exports only with the left Ctrl key; Ctrl+E below accepts either Ctrl key.
			if (e.Key == Key.S && System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				this.ExportToExcel();
			}
			// Ctrl+L without a handler returns here, so the checks below are not reached for that
			// press.
			if (e.Key == Key.L && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				EventArgs eventArg = new EventArgs();
				if (this._ctrlL == null)
				{
					return;
				}
				this._ctrlL(this, eventArg);
				this.IsCtrlKey = true;
				if (this.frmBrw.oBrowse.Records.Count > 0)
				{
					this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
					{
						this.frmBrw.oBrowse.ActiveRecord = this.frmBrw.oBrowse.Records[0];
					}));
				}
			}
			if (e.Key == Key.R && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				EventArgs eventArg1 = new EventArgs();
				if (this._ctrlR == null)
				{
					return;
				}
				// Sorting and the group-by header style are cleared before the refresh handler
				// reloads data, so the refreshed rows come back ungrouped.
				this.DataGrid.FieldLayouts[0].SortedFields.Clear();
				if (this.DataGrid.FieldLayoutSettings.HeaderPrefixAreaStyle == (Style)this.DataGrid.FindResource("StyleHeaderPrefixAreaForGroup"))
				{
					this.DataGrid.FieldLayoutSettings.HeaderPrefixAreaStyle = null;
				}
				this._ctrlR(this, eventArg1);
				if (this.frmBrw.oBrowse.Records.Count > 0)
				{
					this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
					{
						this.SetActiveRecord();
					}));
				}
				this.IsCtrlKey = true;

				// The report properties update is queued on the current thread's dispatcher at
				// background priority, behind the refresh work.
				Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
				{
					SmReport.Report.Properties.Update();
				}), DispatcherPriority.Background);
			}
			if (e.Key == Key.E && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				this.ExportToExcel();
			}
			// Ctrl+Shift+C copies the grid as text built from BrowseFields by
			// SysFunc.GenerateStringBrowse.
			if (System.Windows.Input.Keyboard.IsKeyDown(Key.C) && (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)) && (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift)))
			{
				System.Windows.Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(this.DataGrid, this.BrowseFields));
			}
		}

		/// <summary>
		/// ObrowseView must be set before the call; otherwise InitFormBrowse does nothing and the
		/// grid shows no layout. The call blocks until the window closes.
		/// </summary>
		public void ShowDialog()
		{
			this.InitFormBrowse();
			BrowseHelper.ShowBrowse(this.frmBrw);
			this.frmBrw.ShowDialog();
		}

		public void InitFormBrowse()
		{
			// No view means no table to lay fields out over, so nothing is built.
			if (this.ObrowseView != null)
			{
				this.InitFormBrowse(this.BrowseFields, this.ObrowseView.Table);
			}
		}

		private void InitFormBrowse(string strBrowse, System.Data.DataTable dt)
		{
			// The window's language follows the thread culture, so number and date formats in
			// cells match it.
			this.frmBrw.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
			// Old layouts are dropped and one new layout is built from the browse string and the
			// table's columns, so FieldLayouts[0] is always this new layout.
			this.frmBrw.GrdBrowse.FieldLayouts.Clear();
			FieldLayout _fieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, this.frmBrw.GrdBrowse, strBrowse, dt);
			this.frmBrw.GrdBrowse.FieldLayouts.Add(_fieldLayout);
			// Summaries are cleared and then rebuilt from BrowseFields, so repeated rebuilds don't
			// stack duplicate sums.
			this.frmBrw.GrdBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
			this.UpdateSumaryFields();

		}

		/// <summary>
		/// A non-empty procedure switches the static procedure and ends with ReloadBrowse. That
		/// call rebuilds through InitFormBrowse, which calls this with an empty name, so the chain
		/// stops there.
		/// </summary>
		public void UpdateSumaryFields(string _procedure)
		{
			if (!string.IsNullOrEmpty(_procedure))
			{
				FormBrowseDynamic.procedure = _procedure;
			}
			// The group-by header style and sort list are reset before the sum list is built from
			// BrowseFields. A field layout must already exist.
			if (this.DataGrid.FieldLayoutSettings.HeaderPrefixAreaStyle == (Style)this.DataGrid.FindResource("StyleHeaderPrefixAreaForGroup"))
			{
				this.DataGrid.FieldLayoutSettings.HeaderPrefixAreaStyle = null;
			}
			this.DataGrid.FieldLayouts[0].SortedFields.Clear();
			SysFunc.CreateSumFieldList(StartupBase.SysObj, this.frmBrw.GrdBrowse, this.BrowseFields);
			this.btnEdit.IsEnabled = (this._f3 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
			this.btnDetail.IsEnabled = (this._f5 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
			if (!string.IsNullOrEmpty(_procedure))
			{
				this.ReloadBrowse();
			}
		}

		public void UpdateSumaryFields()
		{
			this.UpdateSumaryFields(string.Empty);
		}

		private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Static and shared by every instance; the last InitComponents or UpdateSumaryFields call
		/// sets it.
		/// </summary>
		public static string procedure = "";

		public static string ten_bang = "";

		/// <summary>
		/// Set from the template dialog after each close.
		/// </summary>
		public static string idtemplate = "";

		private void GrdBrowse_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
            try
            {
                // When DrillDownType is "1", drill-down runs on single click in
                // PreviewMouseLeftButtonUp instead. Unlike that path, this one does not check
                // AllowModifyVoucher.
                if (BrowseHelper.DrillDownType == "1")
                    return;

                // Clicks on element types that BrowseHelper does not accept for drill-down are
                // ignored.
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                    return;

                BrowseHelper.DrillDown(frmBrw.oBrowse);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
		}

		private void GrdBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
            try
            {
                // Nếu là thực hiện double click thì bỏ qua, vì 
                // double click đã thực hiện Drill down rồi . 
                if (e.ClickCount > 1)
                    return;
                // Single-click drill-down requires AllowModifyVoucher and the "1" drill-down type.
                if (!AllowModifyVoucher) return;

                if (BrowseHelper.DrillDownType != "1")
                    return;

                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                    return;

                BrowseHelper.DrillDown(frmBrw.oBrowse);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
		}

		/// <summary>
		/// Makes a data record and its first cell active and focused, so keyboard navigation works
		/// after loading or refreshing. Errors are logged, not thrown.
		/// </summary>
		public void SetActiveRecord()
		{
			try
			{
				this.btnEdit.IsEnabled = (this._f3 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
				this.btnDetail.IsEnabled = (this._f5 == null ? false : this.frmBrw.GrdBrowse.Records.Count > 0);
				if (this.frmBrw.GrdBrowse.Records.Count > 0)
				{
					this.frmBrw.GrdBrowse.Focus();
					if (this.frmBrw.GrdBrowse.ActiveRecord == null)
					{
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;
					}
					// With grouping, Records[0] is a group row and the cast gives null. The loop
					// walks first children down until it reaches a data record. With two group
					// levels, group g1 leads to group g2, which leads to the first data row.
					if (this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord == null)
					{
						DataRecord dataRecord = null;
						Record item = this.frmBrw.GrdBrowse.Records[0];
						List<Record> records = new List<Record>();
						int num = 0;
						if (item != null)
						{
							records.Add(item);
							while (dataRecord == null)
							{
								dataRecord = records[num].ViewableChildRecords[0] as DataRecord;
								if (dataRecord == null)
								{
									Record viewableChildRecords = records[num].ViewableChildRecords[0];
									records.Add(viewableChildRecords);
									num++;
								}
							}
						}
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = dataRecord;
					}
					if (this.frmBrw.GrdBrowse.ActiveRecord == null)
					{
                        this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;
					}
					// The first cell becomes active so typing and arrow keys start from the left
					// of the selected row.
					DataRecord dataPresenter = this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord;
					if (dataPresenter != null && dataPresenter.Cells.Count > 0)
					{
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = dataPresenter.Cells[0];
					}
				}

			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
	}
}
