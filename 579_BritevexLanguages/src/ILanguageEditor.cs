/*
 * Contract for showing an editor for one window's language data, keyed by winId.
 */
using System.Windows;

namespace Britevex.Languages {
    public interface ILanguageEditor {
        void ShowEditor(Window winForm, string winId);
    }
}
