/*
 * Builds the RZ window's WPF control tree in code instead of XAML. InitializeComponent makes a
 * root Grid the window content and puts a connection label and a TabControl in it. The TabControl
 * has three tabs: parameters, a schematic image and the graph with its controls. Every control is
 * kept in an internal field so the other parts of this partial class can reach it. Event handlers
 * are attached as each control is created. No text, size or grid position is set in this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using common_proc.Controls;
using DrvRetHF64;

namespace RetomHF64_HAND
{
    public partial class RZ : WindowPribor
    {
        /// <summary>
        /// Set to this at the start of InitializeComponent, so it is the window itself; the Loaded
        /// handler is attached through it.
        /// </summary>
        internal RZ winRZ;
        internal Grid main_afс;
        internal Label lpRetomHFConnect;

        // Вкладка параметров
        internal TabItem ti_parametrs;
        internal Grid gr_parametrs;
        /// <summary>
        /// These four checkbox and TextBoxDigital pairs are separate instances from the
        /// minX/maxX/minY/maxY pairs on the graph tab, and no handlers are attached to them here.
        /// </summary>
        internal WrapPanel wp_minx_Copy;
        internal CheckBox cb_minx1;
        internal TextBoxDigital minX1;
        internal WrapPanel wp_maxx_Copy;
        internal CheckBox cb_maxx1;
        internal TextBoxDigital maxX1;
        internal WrapPanel wp_miny_Copy;
        internal CheckBox cb_miny1;
        internal TextBoxDigital miny1;
        internal WrapPanel wp_maxy_Copy;
        internal CheckBox cb_maxy1;
        internal TextBoxDigital maxy1;
        internal Label lbRin;
        internal ComboBox cbRout_Gen;
        internal Grid gr_Fmin;
        internal Label label;
        internal TextBox tbF1;
        internal Grid gr_Fmax;
        internal Label label1;
        internal TextBox tbF2;
        internal Grid gr_Fstep;
        internal Label label2;
        internal TextBox tbF;
        internal Grid gr_U;
        internal Label label3;
        internal TextBox tbU;
        internal Label Вход_1;
        internal StackPanel spRizm;
        internal Label lbRout;
        internal ComboBox cbRin_Izm;
        /// <summary>
        /// The three buttons share one parent panel and no GroupName, so WPF treats them as one
        /// exclusive group; all of them send Click to onPredelU, which gets the clicked button as
        /// sender.
        /// </summary>
        internal WrapPanel wpRZ_Predel;
        internal RadioButton LoPredel;
        internal RadioButton MidPredel;
        internal RadioButton HiPredel;
        internal StackPanel spTizm;
        internal Label lbTizm;
        internal ComboBox cbT_Izm;
        internal Grid gr_Fmin_Copy;
        internal Label label7;
        internal TextBox tbR1;
        internal Grid gr_Fmax_Copy;
        internal Label label8;
        internal TextBox tbR2;
        internal Label Вход_2_Uвч;
        internal WrapPanel wpRZ_Predel_Uвч;
        internal RadioButton LoPredel1;
        internal RadioButton HiPredel1;
        /// <summary>
        /// Each GroupBox holds its radio buttons in its own StackPanel, which forms its own
        /// exclusive group. The output group's three buttons all go to onGenerator.
        /// </summary>
        internal GroupBox gb_Out;
        internal RadioButton rb_out_gen1;
        internal RadioButton rb_out_gen2_AC;
        internal RadioButton rb_out_gen2_DC;
        /// <summary>
        /// The five input buttons all share the onIzmeritel handler.
        /// </summary>
        internal GroupBox gb_In;
        internal RadioButton rb_in_izm1;
        internal RadioButton rb_in_U_LF;
        internal RadioButton rb_in_I_LF;
        internal RadioButton rb_in_I_HF;
        internal RadioButton rb_in_U_HF;
        /// <summary>
        /// Holds the ten error labels stacked top to bottom in order, lbErr first and lbErr9 last.
        /// </summary>
        internal StackPanel sp_Err_Parram;
        internal Label lbErr;
        internal Label lbErr1;
        internal Label lbErr2;
        internal Label lbErr3;
        internal Label lbErr4;
        internal Label lbErr5;
        internal Label lbErr6;
        internal Label lbErr7;
        internal Label lbErr8;
        internal Label lbErr9;

        // Вкладка схемы
        internal TabItem ti_shema;
        internal Image image_shema;

        // Вкладка графика
        internal TabItem ti_RZ;
        internal Grid grid_RZ;
        internal Button LoadGraphFromFile;
        internal Button SaveGraphToFile;
        internal Button SaveGraphToPicture;
        internal Button ___Button___Button2_;
        internal Button ___Button___Button1_;
        internal Button ___Button___Report;
        /// <summary>
        /// Click goes to AutoShot, the same handler as ___Button___Старт_. The button named
        /// ___Button___AutoShot_ is wired to Start_Stop instead.
        /// </summary>
        internal ToggleButton btnStartStop;
        /// <summary>
        /// Gets a context menu with two items wired to onViewTable and onPrintGraph.
        /// ContextMenuOpening is subscribed through a FrameworkElement cast.
        /// </summary>
        internal OxyPlot.Wpf.Plot oxypGraphRZ;
        internal WrapPanel wp_H1;
        internal CheckBox cb_H1;
        /// <summary>
        /// Of the scale boxes, only this one has a change handler, onChangeH1. The cast to
        /// TextBoxBase exposes its TextChanged event.
        /// </summary>
        internal TextBoxDigital tbH1;
        internal WrapPanel wp_minx;
        internal CheckBox cb_minX;
        internal TextBoxDigital minX;
        internal WrapPanel wp_maxx;
        internal CheckBox cb_maxX;
        internal TextBoxDigital maxX;
        internal WrapPanel wp_miny;
        internal CheckBox cb_minY;
        internal TextBoxDigital minY;
        internal WrapPanel wp_maxy;
        internal CheckBox cb_maxY;
        internal TextBoxDigital maxY;
        internal Button ___Button__Set_Graph_Mashtab_;
        internal CheckBox cb_Scan;
        /// <summary>
        /// All eight value checkboxes, the four here and cbFi, cbZ, cbR and cbX below, share
        /// cbRZFI_Click.
        /// </summary>
        internal CheckBox cbZ_;
        internal CheckBox cbR_;
        internal CheckBox cbX_;
        internal CheckBox cbFi_;
        internal CheckBox cbFi;
        internal CheckBox cbZ;
        internal CheckBox cbR;
        internal CheckBox cbX;
        internal Grid gr_Ftek;
        internal Label label4;
        internal TextBox tbFtek;
        internal Grid gr_Aout;
        internal Label label6;
        internal TextBox tbAout;
        internal Grid gr_Fi;
        internal TextBox tbFi;
        internal Grid gr_Z;
        internal TextBox tbZ;
        internal Grid gr_R;
        internal TextBox tbR;
        internal Grid gr_X;
        internal TextBox tbX;
        internal Grid gr_Fpolosa;
        internal Label label9;
        internal TextBox tbFpolosa;
        internal Grid gr_Fpolosa_Left;
        internal Label label19;
        internal TextBox tbFpolosa_Left;
        internal Grid gr_Fpolosa_Central;
        internal Label label18;
        internal TextBox tbFpolosa_Central;
        internal Grid gr_Fpolosa_Right;
        internal Label label10;
        internal TextBox tbFpolosa_Right;
        internal Grid gr_deltaV;
        internal Label label12;
        internal TextBox tbdeltaV;
        internal Label lbStartGen;
        internal Label lbCorrect;
        internal ProgressBar pbWork;
        internal TextBoxDigital A1;
        internal TextBoxDigital F1;
        internal TextBoxDigital A2;
        internal TextBoxDigital F2;
        internal Button btRecalcSin;
        internal FlashButtonRG indFind_SIN;
        internal Button btCalcFFT;
        internal FlashButtonRG indFind_FFT;
        internal TextBoxDigital Fc;
        internal Grid gr_Atek;
        internal Label label5;
        internal TextBox tbAtek;
        internal Button ___Button___Button21_;
        internal Button __btn3dB;
        internal Button ___Button___Старт_;
        internal Button ___Button___Shot_;
        internal Button ___Button___AutoShot_;
        internal CheckBox cb_Nalogenie;
        /// <summary>
        /// Uses Checked and Unchecked rather than Click, so its handlers also run when IsChecked is
        /// changed from code.
        /// </summary>
        internal CheckBox cb_dB_V;
        internal Grid gr_deltaH;
        internal Label label11;
        internal TextBox tbdeltaH;

        /// <summary>
        /// Appends child to the parent's Children and returns the same instance typed as T. This
        /// lets one expression create, attach and store a control.
        /// </summary>
        private static T AddChild<T>(Panel parent, T child) where T : UIElement
        {
            parent.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Tabs are added in order, so their indices are 0 for parameters, 1 for the schematic and
        /// 2 for the graph. Within a Grid, children that share a cell draw in the order they are
        /// added, with later ones on top.
        /// </summary>
        private void InitializeComponent()
        {
            winRZ = this;
            winRZ.Loaded += new RoutedEventHandler(winRZ_Loaded);

            main_afс = new Grid();
            winRZ.Content = main_afс;

            lpRetomHFConnect = AddChild(main_afс, new Label());

            TabControl tabControl = AddChild(main_afс, new TabControl());

            // Вкладка параметров
            ti_parametrs = new TabItem();
            tabControl.Items.Add(ti_parametrs);
            gr_parametrs = new Grid();
            ti_parametrs.Content = gr_parametrs;

            wp_minx_Copy = AddChild(gr_parametrs, new WrapPanel());
            cb_minx1 = AddChild(wp_minx_Copy, new CheckBox());
            minX1 = AddChild(wp_minx_Copy, new TextBoxDigital());

            wp_maxx_Copy = AddChild(gr_parametrs, new WrapPanel());
            cb_maxx1 = AddChild(wp_maxx_Copy, new CheckBox());
            maxX1 = AddChild(wp_maxx_Copy, new TextBoxDigital());

            wp_miny_Copy = AddChild(gr_parametrs, new WrapPanel());
            cb_miny1 = AddChild(wp_miny_Copy, new CheckBox());
            miny1 = AddChild(wp_miny_Copy, new TextBoxDigital());

            wp_maxy_Copy = AddChild(gr_parametrs, new WrapPanel());
            cb_maxy1 = AddChild(wp_maxy_Copy, new CheckBox());
            maxy1 = AddChild(wp_maxy_Copy, new TextBoxDigital());

            lbRin = AddChild(gr_parametrs, new Label());
            cbRout_Gen = AddChild(gr_parametrs, new ComboBox());
            cbRout_Gen.SelectionChanged += new SelectionChangedEventHandler(onRout);

            gr_Fmin = AddChild(gr_parametrs, new Grid());
            label = AddChild(gr_Fmin, new Label());
            tbF1 = AddChild(gr_Fmin, new TextBox());

            gr_Fmax = AddChild(gr_parametrs, new Grid());
            label1 = AddChild(gr_Fmax, new Label());
            tbF2 = AddChild(gr_Fmax, new TextBox());

            gr_Fstep = AddChild(gr_parametrs, new Grid());
            label2 = AddChild(gr_Fstep, new Label());
            tbF = AddChild(gr_Fstep, new TextBox());

            gr_U = AddChild(gr_parametrs, new Grid());
            label3 = AddChild(gr_U, new Label());
            tbU = AddChild(gr_U, new TextBox());

            Вход_1 = AddChild(gr_parametrs, new Label());

            spRizm = AddChild(gr_parametrs, new StackPanel());
            lbRout = AddChild(spRizm, new Label());
            cbRin_Izm = AddChild(spRizm, new ComboBox());
            cbRin_Izm.SelectionChanged += new SelectionChangedEventHandler(onRin);

            wpRZ_Predel = AddChild(gr_parametrs, new WrapPanel());
            LoPredel = AddChild(wpRZ_Predel, new RadioButton());
            LoPredel.Click += new RoutedEventHandler(onPredelU);
            MidPredel = AddChild(wpRZ_Predel, new RadioButton());
            MidPredel.Click += new RoutedEventHandler(onPredelU);
            HiPredel = AddChild(wpRZ_Predel, new RadioButton());
            HiPredel.Click += new RoutedEventHandler(onPredelU);

            spTizm = AddChild(gr_parametrs, new StackPanel());
            lbTizm = AddChild(spTizm, new Label());
            cbT_Izm = AddChild(spTizm, new ComboBox());

            gr_Fmin_Copy = AddChild(gr_parametrs, new Grid());
            label7 = AddChild(gr_Fmin_Copy, new Label());
            tbR1 = AddChild(gr_Fmin_Copy, new TextBox());

            gr_Fmax_Copy = AddChild(gr_parametrs, new Grid());
            label8 = AddChild(gr_Fmax_Copy, new Label());
            tbR2 = AddChild(gr_Fmax_Copy, new TextBox());

            Вход_2_Uвч = AddChild(gr_parametrs, new Label());

            wpRZ_Predel_Uвч = AddChild(gr_parametrs, new WrapPanel());
            LoPredel1 = AddChild(wpRZ_Predel_Uвч, new RadioButton());
            LoPredel1.Click += new RoutedEventHandler(onPredelUвч);
            HiPredel1 = AddChild(wpRZ_Predel_Uвч, new RadioButton());
            HiPredel1.Click += new RoutedEventHandler(onPredelUвч);

            // Выход генератора
            gb_Out = AddChild(gr_parametrs, new GroupBox());
            StackPanel spOut = new StackPanel();
            gb_Out.Content = spOut;
            rb_out_gen1 = AddChild(spOut, new RadioButton());
            rb_out_gen1.Click += new RoutedEventHandler(onGenerator);
            rb_out_gen2_AC = AddChild(spOut, new RadioButton());
            rb_out_gen2_AC.Click += new RoutedEventHandler(onGenerator);
            rb_out_gen2_DC = AddChild(spOut, new RadioButton());
            rb_out_gen2_DC.Click += new RoutedEventHandler(onGenerator);

            // Вход измерителя
            gb_In = AddChild(gr_parametrs, new GroupBox());
            StackPanel spIn = new StackPanel();
            gb_In.Content = spIn;
            rb_in_izm1 = AddChild(spIn, new RadioButton());
            rb_in_izm1.Click += new RoutedEventHandler(onIzmeritel);
            rb_in_U_LF = AddChild(spIn, new RadioButton());
            rb_in_U_LF.Click += new RoutedEventHandler(onIzmeritel);
            rb_in_I_LF = AddChild(spIn, new RadioButton());
            rb_in_I_LF.Click += new RoutedEventHandler(onIzmeritel);
            rb_in_I_HF = AddChild(spIn, new RadioButton());
            rb_in_I_HF.Click += new RoutedEventHandler(onIzmeritel);
            rb_in_U_HF = AddChild(spIn, new RadioButton());
            rb_in_U_HF.Click += new RoutedEventHandler(onIzmeritel);

            sp_Err_Parram = AddChild(gr_parametrs, new StackPanel());
            lbErr = AddChild(sp_Err_Parram, new Label());
            lbErr1 = AddChild(sp_Err_Parram, new Label());
            lbErr2 = AddChild(sp_Err_Parram, new Label());
            lbErr3 = AddChild(sp_Err_Parram, new Label());
            lbErr4 = AddChild(sp_Err_Parram, new Label());
            lbErr5 = AddChild(sp_Err_Parram, new Label());
            lbErr6 = AddChild(sp_Err_Parram, new Label());
            lbErr7 = AddChild(sp_Err_Parram, new Label());
            lbErr8 = AddChild(sp_Err_Parram, new Label());
            lbErr9 = AddChild(sp_Err_Parram, new Label());

            // Вкладка схемы
            ti_shema = new TabItem();
            tabControl.Items.Add(ti_shema);
            image_shema = new Image();
            ti_shema.Content = image_shema;

            // Вкладка графика
            ti_RZ = new TabItem();
            tabControl.Items.Add(ti_RZ);
            grid_RZ = new Grid();
            ti_RZ.Content = grid_RZ;

            LoadGraphFromFile = AddChild(grid_RZ, new Button());
            LoadGraphFromFile.Click += new RoutedEventHandler(LoadGraphFromFile_Click);
            SaveGraphToFile = AddChild(grid_RZ, new Button());
            SaveGraphToFile.Click += new RoutedEventHandler(SaveGraphToFile_Click);
            SaveGraphToPicture = AddChild(grid_RZ, new Button());
            SaveGraphToPicture.Click += new RoutedEventHandler(SaveGraphToFilePicture_Click);
            ___Button___Button2_ = AddChild(grid_RZ, new Button());
            ___Button___Button2_.Click += new RoutedEventHandler(___AutoMashtab__Click);
            ___Button___Button1_ = AddChild(grid_RZ, new Button());
            ___Button___Button1_.Click += new RoutedEventHandler(___Button___Button1__Click);
            ___Button___Report = AddChild(grid_RZ, new Button());
            ___Button___Report.Click += new RoutedEventHandler(___Button___Report_Click);

            Button btnWord = AddChild(grid_RZ, new Button());
            btnWord.Click += new RoutedEventHandler(toWord);
            Button btnExcel = AddChild(grid_RZ, new Button());
            btnExcel.Click += new RoutedEventHandler(toExcel);

            btnStartStop = AddChild(grid_RZ, new ToggleButton());
            btnStartStop.Click += new RoutedEventHandler(AutoShot);

            oxypGraphRZ = AddChild(grid_RZ, new OxyPlot.Wpf.Plot());
            ((FrameworkElement)oxypGraphRZ).ContextMenuOpening += new ContextMenuEventHandler(oxypGraphRZ_ContextMenuOpening);
            ContextMenu graphMenu = new ContextMenu();
            MenuItem miViewTable = new MenuItem();
            miViewTable.Click += new RoutedEventHandler(onViewTable);
            graphMenu.Items.Add(miViewTable);
            MenuItem miPrintGraph = new MenuItem();
            miPrintGraph.Click += new RoutedEventHandler(onPrintGraph);
            graphMenu.Items.Add(miPrintGraph);
            oxypGraphRZ.ContextMenu = graphMenu;

            // Масштаб графика
            wp_H1 = AddChild(grid_RZ, new WrapPanel());
            cb_H1 = AddChild(wp_H1, new CheckBox());
            tbH1 = AddChild(wp_H1, new TextBoxDigital());
            ((TextBoxBase)tbH1).TextChanged += new TextChangedEventHandler(onChangeH1);

            wp_minx = AddChild(grid_RZ, new WrapPanel());
            cb_minX = AddChild(wp_minx, new CheckBox());
            minX = AddChild(wp_minx, new TextBoxDigital());

            wp_maxx = AddChild(grid_RZ, new WrapPanel());
            cb_maxX = AddChild(wp_maxx, new CheckBox());
            maxX = AddChild(wp_maxx, new TextBoxDigital());

            wp_miny = AddChild(grid_RZ, new WrapPanel());
            cb_minY = AddChild(wp_miny, new CheckBox());
            minY = AddChild(wp_miny, new TextBoxDigital());

            wp_maxy = AddChild(grid_RZ, new WrapPanel());
            cb_maxY = AddChild(wp_maxy, new CheckBox());
            maxY = AddChild(wp_maxy, new TextBoxDigital());

            ___Button__Set_Graph_Mashtab_ = AddChild(grid_RZ, new Button());
            ___Button__Set_Graph_Mashtab_.Click += new RoutedEventHandler(___Button__Set_Graph_Mashtab__Click);

            cb_Scan = AddChild(grid_RZ, new CheckBox());

            // Выбор отображаемых величин
            cbZ_ = AddChild(grid_RZ, new CheckBox());
            cbZ_.Click += new RoutedEventHandler(cbRZFI_Click);
            cbR_ = AddChild(grid_RZ, new CheckBox());
            cbR_.Click += new RoutedEventHandler(cbRZFI_Click);
            cbX_ = AddChild(grid_RZ, new CheckBox());
            cbX_.Click += new RoutedEventHandler(cbRZFI_Click);
            cbFi_ = AddChild(grid_RZ, new CheckBox());
            cbFi_.Click += new RoutedEventHandler(cbRZFI_Click);

            // Текущие значения
            gr_Ftek = AddChild(grid_RZ, new Grid());
            label4 = AddChild(gr_Ftek, new Label());
            tbFtek = AddChild(gr_Ftek, new TextBox());

            gr_Aout = AddChild(grid_RZ, new Grid());
            label6 = AddChild(gr_Aout, new Label());
            tbAout = AddChild(gr_Aout, new TextBox());

            gr_Fi = AddChild(grid_RZ, new Grid());
            cbFi = AddChild(gr_Fi, new CheckBox());
            cbFi.Click += new RoutedEventHandler(cbRZFI_Click);
            tbFi = AddChild(gr_Fi, new TextBox());

            gr_Z = AddChild(grid_RZ, new Grid());
            cbZ = AddChild(gr_Z, new CheckBox());
            cbZ.Click += new RoutedEventHandler(cbRZFI_Click);
            tbZ = AddChild(gr_Z, new TextBox());

            gr_R = AddChild(grid_RZ, new Grid());
            cbR = AddChild(gr_R, new CheckBox());
            cbR.Click += new RoutedEventHandler(cbRZFI_Click);
            tbR = AddChild(gr_R, new TextBox());

            gr_X = AddChild(grid_RZ, new Grid());
            cbX = AddChild(gr_X, new CheckBox());
            cbX.Click += new RoutedEventHandler(cbRZFI_Click);
            tbX = AddChild(gr_X, new TextBox());

            // Полоса пропускания
            gr_Fpolosa = AddChild(grid_RZ, new Grid());
            label9 = AddChild(gr_Fpolosa, new Label());
            tbFpolosa = AddChild(gr_Fpolosa, new TextBox());

            gr_Fpolosa_Left = AddChild(grid_RZ, new Grid());
            label19 = AddChild(gr_Fpolosa_Left, new Label());
            tbFpolosa_Left = AddChild(gr_Fpolosa_Left, new TextBox());

            gr_Fpolosa_Central = AddChild(grid_RZ, new Grid());
            label18 = AddChild(gr_Fpolosa_Central, new Label());
            tbFpolosa_Central = AddChild(gr_Fpolosa_Central, new TextBox());

            gr_Fpolosa_Right = AddChild(grid_RZ, new Grid());
            label10 = AddChild(gr_Fpolosa_Right, new Label());
            tbFpolosa_Right = AddChild(gr_Fpolosa_Right, new TextBox());

            gr_deltaV = AddChild(grid_RZ, new Grid());
            label12 = AddChild(gr_deltaV, new Label());
            tbdeltaV = AddChild(gr_deltaV, new TextBox());

            gr_deltaH = AddChild(grid_RZ, new Grid());
            label11 = AddChild(gr_deltaH, new Label());
            tbdeltaH = AddChild(gr_deltaH, new TextBox());

            lbStartGen = AddChild(grid_RZ, new Label());
            lbCorrect = AddChild(grid_RZ, new Label());
            pbWork = AddChild(grid_RZ, new ProgressBar());

            // Расчет синуса и БПФ
            A1 = AddChild(grid_RZ, new TextBoxDigital());
            F1 = AddChild(grid_RZ, new TextBoxDigital());
            A2 = AddChild(grid_RZ, new TextBoxDigital());
            F2 = AddChild(grid_RZ, new TextBoxDigital());

            btRecalcSin = AddChild(grid_RZ, new Button());
            btRecalcSin.Click += new RoutedEventHandler(btReCalcSin_Click);
            indFind_SIN = AddChild(grid_RZ, new FlashButtonRG());

            btCalcFFT = AddChild(grid_RZ, new Button());
            btCalcFFT.Click += new RoutedEventHandler(btCalcFFT_Click);
            indFind_FFT = AddChild(grid_RZ, new FlashButtonRG());

            Fc = AddChild(grid_RZ, new TextBoxDigital());

            gr_Atek = AddChild(grid_RZ, new Grid());
            label5 = AddChild(gr_Atek, new Label());
            tbAtek = AddChild(gr_Atek, new TextBox());

            // Управление измерением
            ___Button___Button21_ = AddChild(grid_RZ, new Button());

            __btn3dB = AddChild(grid_RZ, new Button());
            __btn3dB.Click += new RoutedEventHandler(_3dB_Click);

            ___Button___Старт_ = AddChild(grid_RZ, new Button());
            ___Button___Старт_.Click += new RoutedEventHandler(AutoShot);

            ___Button___Shot_ = AddChild(grid_RZ, new Button());
            ___Button___Shot_.Click += new RoutedEventHandler(Shot);

            ___Button___AutoShot_ = AddChild(grid_RZ, new Button());
            ___Button___AutoShot_.Click += new RoutedEventHandler(Start_Stop);

            cb_Nalogenie = AddChild(grid_RZ, new CheckBox());

            cb_dB_V = AddChild(grid_RZ, new CheckBox());
            cb_dB_V.Checked += new RoutedEventHandler(cb_dB_V_Checked);
            cb_dB_V.Unchecked += new RoutedEventHandler(cb_dB_V_Unchecked);
        }
    }
}
