/*
 * Contract for applying a language to a window's visual tree and editing its translations.
 */
using System.Windows;
using System.Windows.Media;

namespace TalraLix
{
    public interface ILanguage
    {
        string Language { get; set; }
        void ChangeLanguage(System.Windows.Media.Visual obj, string winId, string language,bool isLoadData);

        void EditLanguage(Window winForm, string winId);
    }
}
