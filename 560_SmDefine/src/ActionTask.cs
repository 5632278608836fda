using System.Windows.Forms;
namespace SmDefine
{
		/// <summary>
		/// None is 0, the value of an unassigned ActionTask.
		/// </summary>
		public enum ActionTask
		{
			None,
			View,
			Add,
			Edit,
			Copy,
			Delete,
			Change,
			Print,
			Save,
			StoreNew,
			Config,
			ViewLog,
			AddNew,
			AddOrDelete,
			Other,
			Load,
			Lock,
			Import,
			Search,
			SaveEdit,
			WinSave,
			EditSDD,
			Confirm,
			Duyet,
			Input,
			UpdateList,
			AddCancel,
			// the voucher shown again after Cancel (398 FrmINSocthda V_Huy, Xoa_vc)
			Carcel,
			// an electronic-invoice step, written to the log (398 FrmINSocthda.ReceiptAndTax btnHuyHDDT3)
			EInvoice
		}
}
