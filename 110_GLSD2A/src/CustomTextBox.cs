// FrmLoc.xaml names local:CustomTextBox (txtghi_no_co): it is JalroTra's one-character option box, under this part's namespace.
namespace GLSD2A
{
	public class CustomTextBox : JalroTra.CustomTextBox { }
}
