// GltcdF.xaml and GltcdLoc.xaml name local:CustomTextBox: it is JalroTra's one-character option box, under this part's namespace.
namespace Gltcd133
{
	public class CustomTextBox : JalroTra.CustomTextBox { }
}
