// GltcbF.xaml, GltcbIn.xaml and the XAML of 109_Gltcb133 and 561_TrialBalance name Gltcb's CustomTextBox: it is JalroTra's
// one-character option box, under this part's namespace.
namespace Gltcb
{
	public class CustomTextBox : JalroTra.CustomTextBox { }
}
