using System.Windows;
using System.Windows.Controls;
using common_proc;
using DrvRetHF64;
using common_sp;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Логика взаимодействия для I_24.xaml
    /// </summary>
    public partial class I_24 : Window
    {
        /// <summary>
        /// Bound two-way to the text box through the window's name, so whatever the technician
        /// types lands here before Save copies it.
        /// </summary>
        public double I { get; set; }
        public double Iдел;

        public I_24()
        {
            I = Iдел = 0;
            Result = false;
            InitializeComponent();
        }

        public bool Result { get; set; }

        private void продолжить_Click(object sender, RoutedEventArgs e)
        {
            // The dialog reports true only if Save was pressed at least once before Continue.
            this.DialogResult = Result;
            this.Close();
        }

        private void Сохранить_Click(object sender, RoutedEventArgs e)
        {
            // Only Save commits the typed value and marks success; closing without Save returns
            // the zero set in the constructor.
            Iдел = I;
            Result = true;
        }
    }
}
