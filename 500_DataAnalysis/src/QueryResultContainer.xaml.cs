using System.Windows.Controls;

namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for QueryResultContainer.xaml
    /// </summary>
    public partial class QueryResultContainer : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this control has no code-behind logic.
        /// </summary>
        public QueryResultContainer()
        {
            InitializeComponent();
        }
    }
}
