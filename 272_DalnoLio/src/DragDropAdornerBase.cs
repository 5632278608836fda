using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalnoLio
{
    /// <summary>
    /// The preview that follows the mouse while DragDropHelper drags a control: it shows the
    /// dragged control's copy as Content, and AdornerDropState tells whether the cursor is over
    /// the drop target (styles and templates switch on it).
    /// </summary>
    public class DragDropAdornerBase : ContentControl
    {
        public static readonly DependencyProperty AdornerDropStateProperty = DependencyProperty.Register("AdornerDropState",
            typeof(DropState), typeof(DragDropAdornerBase), new FrameworkPropertyMetadata(default(DropState)));

        public DropState AdornerDropState
        {
            get { return (DropState)GetValue(AdornerDropStateProperty); }
            set { SetValue(AdornerDropStateProperty, value); }
        }
    }

    /// <summary>
    /// The drag preview the form designer gives its controls: the dragged copy in a frame that
    /// turns green over a place it can be dropped and red elsewhere.
    /// </summary>
    public class AdornerControl : DragDropAdornerBase
    {
        public AdornerControl()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(AdornerControl)) { VisualTree = border };
            BorderThickness = new Thickness(2);
            Padding = new Thickness(2);
            Background = Brushes.White;
            ShowState(AdornerDropState);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == AdornerDropStateProperty) ShowState((DropState)e.NewValue);
        }

        private void ShowState(DropState state)
        {
            BorderBrush = state == DropState.CanDrop ? Brushes.Green : state == DropState.CannotDrop ? Brushes.Red : Brushes.Gray;
        }
    }

    /// <summary>
    /// The layout grid that holds a window's data grid. The form designer (FrmDesign) and
    /// DragDropHelper treat it as a container controls can be dropped into.
    /// </summary>
    public class DragDropBasicGridView : Grid
    {
    }
}
