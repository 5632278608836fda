// GltcaF.xaml names local:CustomTextBox: it is JalroTra's one-character option box, under this part's namespace.
namespace Gltca133
{
	public class CustomTextBox : JalroTra.CustomTextBox { }
}
