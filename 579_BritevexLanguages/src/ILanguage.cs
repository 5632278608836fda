/*
 * Contract for a translator that swaps a window's captions into a chosen language and opens
 * editing of its language data.
 */
using System.Windows;
using System.Windows.Media;

namespace Britevex.Languages {
    public interface ILanguage {
        string Language { get; set; }

        void ChangeLanguage(Visual obj, string winId, string language, bool isLoadData);

        void EditLanguage(Window winForm, string winId);
    }
}
