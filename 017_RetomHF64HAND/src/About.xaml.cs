/*
 * Fills the About window with data from an optional driver. Two static collections of name/type
 * rows are cleared and refilled on each construction. SP gets one status row per entry, read from
 * the driver parameters' GetSP. TR gets five capability rows from the parameters' check methods.
 * Without a driver or its parameters, every SP row reads "Демо" and every TR row shows its
 * fallback text. The collections and the assembly version are bound to the window once
 * InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
namespace RetomHF64_HAND
{
    /// <summary>
    /// Name/type pair shown as one row in the About window's grids; both constructors default Type
    /// to "Демо" unless told otherwise.
    /// </summary>
    public class SP_Information
    {
        public string Name        { get; set; }
        public string Type        { get; set; }
        public SP_Information() 
        {
            Name = "";
            Type = "Демо";
        }
        public SP_Information(string _Name, string _Type = "Демо") 
        {
            Name = _Name;
            Type = _Type;
        }
    }
	/// <summary>
	/// Логика взаимодействия для About.xaml
	/// </summary>
	public partial class About : Window
	{
        /// <summary>
        /// Static, so all About instances share it; each constructor clears and refills it, so a
        /// newly opened window replaces the rows an earlier one showed.
        /// </summary>
        public static ObservableCollection<SP_Information> SP = new ObservableCollection<SP_Information>();
        public string Version { get; set; }
        public string NeedVersionRet { get; set; }
        public About(DrvRetHF64.CDrvRetom drv=null)
        {
            if (SP != null)
            {
                SP.Clear();
            }
            else
            {
                SP = new ObservableCollection<SP_Information>();
            }
            // Every GetSP call below sits behind b_SP with short-circuit &&, so a null driver or
            // null parameters never reaches GetSP and the row falls back to "Демо".
            bool b_SP = (drv!=null)&&(drv._RetomHF64_Parameters_!=null);
            byte ix = 0;
            // ix is the second GetSP argument for every row: 1 when btSP_DATE is present,
            // otherwise 0.
            if (b_SP && (drv._RetomHF64_Parameters_.btSP_DATE != null)) ix = 1;
            // Exposed through a property because the window binds to itself (DataContext = this
            // below).
            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // A row reads "Рабочая" only when b_SP holds and GetSP returns true for that index,
            // e.g. GetSP(0, ix) true gives the first row "Рабочая".
            SP.Add(new SP_Information("Вирт.лаборатория", b_SP && drv._RetomHF64_Parameters_.GetSP(0, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("ПВЗ-90М", b_SP && drv._RetomHF64_Parameters_.GetSP(1, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("ПВЗУ-Е", b_SP && drv._RetomHF64_Parameters_.GetSP(2, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("ПВЗУ-М", b_SP && drv._RetomHF64_Parameters_.GetSP(3, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("АНКА-АВПА", b_SP && drv._RetomHF64_Parameters_.GetSP(4, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("АКА КЕДР 16/32 ПРМ", b_SP && drv._RetomHF64_Parameters_.GetSP(5, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("АКА КЕДР 16/32 ПРД", b_SP && drv._RetomHF64_Parameters_.GetSP(5, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("УПКЦ", b_SP && drv._RetomHF64_Parameters_.GetSP(7, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("ПВЗЛ", b_SP && drv._RetomHF64_Parameters_.GetSP(8, ix) ? "Рабочая" : "Демо"));
            SP.Add(new SP_Information("АВАНТ", b_SP && drv._RetomHF64_Parameters_.GetSP(9, ix) ? "Рабочая" : "Демо"));
            // Inserts the NeedVerRetom resource value into the stNeedVerRetom format text.
            NeedVersionRet = string.Format(Properties.Resources.stNeedVerRetom,
                                           Properties.Resources.NeedVerRetom);
            // Same clear-or-create handling as SP, since TR is also static and shared.
            if (TR != null)
                TR.Clear();
            else
                TR = new ObservableCollection<SP_Information>();
            // All flags start false, so without a driver or parameters each TR row shows its
            // second alternative, e.g. "6 В", "предел 10 В" and "---".
            bool bInp1_06 = false;
            bool bOut1 = false;
            bool bUвх2_15 = false;
            bool bOut2 = false;
            bool bInp1_110 = false;
            if (drv != null)
            {
                // ri is read once from the driver and passed to each parameter check.
                proc_func_const.RetomInformation ri = drv.GetRI();
                DrvRetHF64.RetomHF64_Parameters params_ = drv._RetomHF64_Parameters_;
                if (params_ != null)
                {
                    bOut1 = params_.CheckGen12V(ri);
                    bInp1_06 = params_.ChecADC1_3Predel(ri);
                    bInp1_110 = params_.ChecADC2_3Predel_Uнч(ri);
                    bUвх2_15 = params_.ChecADC2_2Predel_Uвч(ri);
                    bOut2 = params_.CheckGen2_Impuls(ri);
                }
            }
            TR.Add(new SP_Information("Выход 1", bOut1 ? "12 В" : "6 В"));
            TR.Add(new SP_Information("Вход 1", string.Format("пределы {0}  В", bInp1_06 ? "1,10,100" : "1,100")));
            TR.Add(new SP_Information("Вход 2 Uвч", bUвх2_15 ? "пределы 1,15 В" : "предел 10 В"));
            TR.Add(new SP_Information("Вход 2 Uнч", string.Format("пределы {0}  В", bInp1_110 ? "3,30,300" : "3,300")));
            TR.Add(new SP_Information("Выход 2", string.Format("{0}", bOut2 ? "имп.режим" : "---")));
            // Named elements such as dgSpecProg and dgTypeRetom exist only after
            // InitializeComponent, so the grid bindings must follow it.
            this.InitializeComponent();
            this.DataContext = this;
            dgSpecProg.DataContext = SP;
            dgTypeRetom.DataContext = TR;
        }
        public static ObservableCollection<SP_Information> TR = new ObservableCollection<SP_Information>();
	}
    
}
