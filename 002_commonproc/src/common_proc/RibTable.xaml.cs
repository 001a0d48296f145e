/*
 * Declares a ribbon window whose content and layout come entirely from its XAML, plus a small
 * value type pairing a string key with a double.
 */
using System.Windows.Controls.Ribbon;
using System.Windows.Controls;

namespace common_proc
{    
    /// <summary>
    /// Interaction logic for RibTable.xaml
    /// </summary>
    public partial class RibTable : RibbonWindow
    {        
        public RibTable()
        {
            InitializeComponent();            
        }                
    }

    /// <summary>
    /// Key and Y read and write the internal fields directly; because this is a struct, changing a
    /// copy taken from a list leaves the stored element unchanged.
    /// </summary>
    public struct TableData
    {
        internal string key;
        internal double y;
        public TableData(string key, double y)
        {
            this.key = key;
            this.y = y;
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}
