/*
 * Contract for opening an editor for a given WPF window and id.
 */
namespace Britevex.Languages
{
	public interface ILanguageEditor
	{
		void ShowEditor(System.Windows.Window winForm, string winId);
	}
}
