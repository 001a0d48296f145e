using System.Windows.Controls;

namespace common_proc
{    
    /// <summary>
    /// Interaction logic for pTable.xaml
    /// </summary>
    public partial class pTable : System.Windows.Controls.Page
    {
        /// <summary>
        /// Page with only an empty grid.
        /// </summary>
        public pTable()
        {
            InitializeComponent();
        }
    }
}
