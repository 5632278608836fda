/*
 * Contract for applying a language to a WPF visual by window id, and for editing it.
 */
namespace Britevex.Languages
{
	public interface ILanguage
	{
		string Language
		{
			get;
			set;
		}
		void ChangeLanguage(System.Windows.Media.Visual obj, string winId, string language, bool isLoadData);
		void EditLanguage(System.Windows.Window winForm, string winId);
	}
}
