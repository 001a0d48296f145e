/*
 * Builds the main window's whole visual tree in code and keeps a field for each control, so
 * handlers elsewhere in the partial class can reach it. InitializeComponent lays out a three-row
 * grid. The ribbon with its tabs and groups sits at the top. Ten special-program controls fill the
 * stretching middle row. A status panel of text blocks, download widgets and toggle indicators
 * sits at the bottom. The static Add helpers each create one control, attach it to the given
 * parent and return it, so the order of calls sets the order in which controls appear.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Interop;


// Добавлены для графика
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;


using RetomHF64_HAND;
using DrvRetHF64;

using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;

using R64_ALVEVEL_P3CK;


namespace RetomHF64_HAND
{
    public partial class MainManualWindow : System.Windows.Controls.Ribbon.RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// RibbonWindow is set to this window itself at the start of InitializeComponent, and its
        /// Closing event is the one hooked to OnClose_Main.
        /// </summary>
        internal MainManualWindow RibbonWindow;
        internal Grid LayoutRoot;
        internal Ribbon _Ribbon_;

        /// <summary>
        /// Items of the ribbon's application menu; Save and Load call the same handlers as the
        /// protocol tab's save and load buttons.
        /// </summary>
        internal RibbonApplicationMenuItem FileSaveButt;
        internal RibbonApplicationMenuItem FileLoadButt;
        internal RibbonApplicationMenuItem About;
        internal RibbonApplicationMenuItem Help;

        /// <summary>
        /// Generator tab controls. Buttons created with a null handler (Gen1, Gen2, Button4,
        /// Button5 to Button8) get no Click subscription at all.
        /// </summary>
        internal RibbonTab GenTab;
        internal RibbonGroup Gen3;
        internal RibbonButton Gen1;
        internal RibbonButton Gen2;
        internal RibbonButton Button4;
        internal RibbonButton ribGen1_HF;
        internal RibbonButton ribGen1_HF_OM;
        internal RibbonButton ribGen2_AC;
        internal RibbonButton ribGen2_DC;
        internal RibbonGroup Group1_Copy;
        internal RibbonButton Button5;
        internal RibbonButton Button6;
        internal RibbonButton Button7;
        internal RibbonButton Button8;

        /// <summary>
        /// Measurement tab. MultU2 and MultU6 are in different groups but share OnMult_2_U, so both
        /// start the same action.
        /// </summary>
        internal RibbonTab MultTab;
        internal RibbonGroup ribMultU;
        internal RibbonButton Button2;
        internal RibbonButton ribMultU1;
        internal RibbonButton MultU2;
        internal RibbonButton Button3;
        internal RibbonButton ribSelectiv;
        internal RibbonGroup ribMultU_F;
        internal RibbonButton Button20;
        internal RibbonButton MultU_F1;
        internal RibbonButton MultU6;
        internal RibbonButton Button24;
        internal RibbonButton MultU_Freq1;
        internal RibbonGroup MultI;
        internal RibbonButton Button9;
        internal RibbonButton I_HF;
        internal RibbonButton I_LF;
        internal RibbonButton Button12;
        internal RibbonGroup ribTimer;
        internal RibbonButton Button10;
        internal RibbonButton Msec;
        internal RibbonButton MultU4;
        internal RibbonButton Button11;
        internal RibbonGroup ribMultUniversal;
        internal RibbonButton Button13;
        internal RibbonButton MultUni;
        internal RibbonButton MultU3;
        internal RibbonButton Button15;
        /// <summary>
        /// tbMin is the only text input on the ribbon. It sits in its own StackPanel, appended
        /// after the buttons of ribMultUniversal.
        /// </summary>
        internal StackPanel spMin;
        internal TextBox tbMin;

        internal RibbonTab Contacts;
        internal RibbonGroup Internal;
        internal RibbonButton Internal_In;
        internal RibbonButton Gen7;
        internal RibbonButton Gen8;
        internal RibbonButton Button19;
        internal RibbonButton Internal_Out;
        internal RibbonGroup External;
        internal RibbonButton InOutContacts;
        internal RibbonButton Button21;
        internal RibbonButton Button22;
        internal RibbonButton Button23;

        internal RibbonTab Setup;
        internal RibbonGroup Group_Find_And_Connect;
        internal RibbonButton Find_And_Connect;
        internal RibbonButton Setup_Param;
        internal RibbonButton Check_Gen;
        internal RibbonButton Check_Tests;
        internal RibbonButton Gen5;
        internal RibbonButton Gen6;
        internal RibbonButton Button14;
        internal RibbonGroup Group_OnOff;
        internal RibbonButton On_Off;
        internal RibbonButton Button16;
        internal RibbonButton Button17;
        internal RibbonButton Button18;
        internal RibbonGroup Group_TEST;
        internal RibbonButton Test1;
        internal RibbonButton Gen4;
        internal RibbonButton Gen9;
        internal RibbonButton Button1;
        internal RibbonButton Test2;
        internal RibbonButton Test3;
        internal RibbonButton Test4;
        internal RibbonGroup Group_Coef;
        internal RibbonButton btnLoadCoef;
        internal RibbonButton Button26;
        internal RibbonButton Button27;
        internal RibbonButton Button28;
        internal RibbonButton btnSaveCoef;

        /// <summary>
        /// The extra tab reuses handlers. ribGen2_DC111 and ribGen2_DC1 both go to OnGen_2_DC like
        /// ribGen2_DC on the generator tab, and ribOscil_ADC4 and ribOscil_ADC1_RMS1 repeat
        /// OnOscil_IN2 and OnOscil_IN1_RMS.
        /// </summary>
        internal RibbonTab AddTab;
        internal RibbonGroup Oscil;
        internal RibbonButton Gen11;
        internal RibbonButton Gen21;
        internal RibbonButton Button41;
        internal RibbonButton ribOscil_ADC1;
        internal RibbonButton ribOscil_ADC2;
        internal RibbonButton ribGen2_DC111;
        internal RibbonButton ribOscil_ADC1_RMS;
        internal RibbonButton ribOscil_ADC2_RMS;
        internal RibbonGroup Group1_Copy111;
        internal RibbonButton Button5111;
        internal RibbonButton Button611;
        internal RibbonButton Button711;
        internal RibbonButton Button811;
        internal RibbonGroup Auto_prov_FP;
        internal RibbonButton ribФП_затух_несогл_кабель;
        internal RibbonButton ribФП_затух_кабель;
        internal RibbonButton ribФП_затух_линия;
        internal RibbonButton ribФП_затух_несогл_линия;
        internal RibbonGroup Auto_prov;
        internal RibbonButton Gen10;
        internal RibbonButton Gen12;
        internal RibbonButton Button25;
        internal RibbonButton ribAutoAFC_IN1;
        internal RibbonButton ribOscil_ADC4;
        internal RibbonButton ribGen2_DC1;
        internal RibbonButton ribOscil_ADC1_RMS1;
        internal RibbonButton ribAFC;
        internal RibbonButton ribAFC_T;
        internal RibbonButton ribAFC_T_N;
        internal RibbonButton ribAX;
        internal RibbonButton ribRZ;
        internal RibbonButton ribPanorama;

        internal RibbonTab ProtocolTab;
        internal RibbonGroup Protocol;
        internal RibbonButton ribProtoclNew;
        internal RibbonButton ribProtoclLoad;
        internal RibbonButton ribProtocolSave;
        internal RibbonGroup Export;
        internal RibbonButton ribProtoclWord;
        internal RibbonButton ribProtoclExcel;

        /// <summary>
        /// spSpecProg occupies the middle grid row, the only star-sized one, so it takes all height
        /// left over after the ribbon and status panel are measured.
        /// </summary>
        internal Grid spSpecProg;
        /// <summary>
        /// All ten program controls are added here with no row or column set, so they share one
        /// cell and later ones are drawn over earlier ones.
        /// </summary>
        internal Grid spSpecProg_List;
        internal R64_PVZU_E.PVZU_E_SPEC_PROG prog_PVZU_E;
        internal R64_PVZ_90.PVZ_90_SPEC_PROG prog_PVZ_90;
        internal R64_AKA_KEDR_PRM.AKA_KEDR_PRM_SPEC_PROG prog_AKA_KEDR_PRM;
        internal R64_AKA_KEDR_PRD.AKA_KEDR_PRD_SPEC_PROG prog_AKA_KEDR_PRD;
        internal R64_ANKA_AVPA_PRM.ANKA_AVPA_PRM_SPEC_PROG prog_ANKA_AVPA_PRM;
        internal R64_ANKA_AVPA_PRD.ANKA_AVPA_PRD_SPEC_PROG prog_ANKA_AVPA_PRD;
        internal R64_UPKC_PRM.UPKC_PRM_SPEC_PROG prog_UPKC_PRM;
        internal R64_UPKC_PRD.UPKC_PRD_SPEC_PROG prog_UPKC_PRD;
        internal R64_PVZL.PVZL_SPEC_PROG prog_PVZL;
        internal R64_ALVEVEL_P3CK.ALVEVEL_P3CK_SPEC_PROG prog_ALVEVEL_P3CK;

        /// <summary>
        /// Bottom-row status panel; its children stack vertically in the order InitializeComponent
        /// adds them.
        /// </summary>
        internal StackPanel spHand;
        internal TextBlock tb_Status;
        internal TextBlock tb_IP_Retom;
        internal TextBlock tb_Status_Retom;
        internal TextBlock tb_FileCoef;
        internal TextBlock tb_LostPacket;
        internal TextBlock tb_BadPacket;
        internal TextBlock tb_newVer;
        /// <summary>
        /// spUpgrade is nested inside spHand and groups the cancel button, progress bar and
        /// byte-count labels; btnCancelDownload gets no Click handler here.
        /// </summary>
        internal StackPanel spUpgrade;
        internal Button btnCancelDownload;
        internal ProgressBar DownloadBar;
        internal Label UserStateLabel;
        internal Label BytesRecievedLabel;
        internal Label TotalBytesRecievedLabel;
        internal ToggleButton LD_In1_600;
        internal ToggleButton LD_In1_75;
        internal ToggleButton LD_Gen1_600;
        internal ToggleButton LD_Gen1_75;
        internal ToggleButton LD_Gen1;
        internal ToggleButton LD_Gen2;
        internal ToggleButton LD_PowerSwitch;
        internal ToggleButton LD_PowerSwitch_Err;
        /// <summary>
        /// btn_SwitchPower is the only toggle in this panel with a Click handler, attached right
        /// after AddToggle because that helper takes none.
        /// </summary>
        internal ToggleButton btn_SwitchPower;
        /// <summary>
        /// indErrConnectRetom is a common_proc control created directly, since the helpers only
        /// build standard TextBlock and ToggleButton instances.
        /// </summary>
        internal common_proc.Controls.FlashButtonRG indErrConnectRetom;
        internal ToggleButton RET_Ready;
        /// <summary>
        /// ExpanderLog holds LB_DEBUG as its content, so the list can be collapsed.
        /// </summary>
        internal Expander ExpanderLog;
        internal ListBox LB_DEBUG;
        internal TextBlock tb_demo;
        internal TextBlock tb_FileCoefLoad;

        /// <summary>
        /// Must run before any field above is read, since none has an initializer and all are
        /// assigned here. Setting Content makes LayoutRoot the window's only content. The first and
        /// last rows are Auto and size to the ribbon and status panel, while the middle row keeps
        /// the default star height. A second call would subscribe OnClose_Main and every Click
        /// handler again and build a new tree.
        /// </summary>
        public void InitializeComponent()
        {
            RibbonWindow = this;
            RibbonWindow.Closing += OnClose_Main;

            LayoutRoot = new Grid();
            LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LayoutRoot.RowDefinitions.Add(new RowDefinition());
            LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Content = LayoutRoot;

            _Ribbon_ = new Ribbon();
            Grid.SetRow(_Ribbon_, 0);
            LayoutRoot.Children.Add(_Ribbon_);

            // Меню приложения
            _Ribbon_.ApplicationMenu = new RibbonApplicationMenu();
            FileSaveButt = AddMenuItem(_Ribbon_.ApplicationMenu, FileSaveButt_Click);
            FileLoadButt = AddMenuItem(_Ribbon_.ApplicationMenu, FileLoadButt_Click);
            About = AddMenuItem(_Ribbon_.ApplicationMenu, About_Click);
            Help = AddMenuItem(_Ribbon_.ApplicationMenu, Help_Click);

            // Генераторы
            GenTab = AddRibbonTab(_Ribbon_);
            Gen3 = AddGroup(GenTab);
            Gen1 = AddButton(Gen3, null);
            Gen2 = AddButton(Gen3, null);
            Button4 = AddButton(Gen3, null);
            ribGen1_HF = AddButton(Gen3, OnGen_1_HF);
            ribGen1_HF_OM = AddButton(Gen3, OnGen_1_HF_OM);
            ribGen2_AC = AddButton(Gen3, OnGen_2_AC);
            ribGen2_DC = AddButton(Gen3, OnGen_2_DC);
            Group1_Copy = AddGroup(GenTab);
            Button5 = AddButton(Group1_Copy, null);
            Button6 = AddButton(Group1_Copy, null);
            Button7 = AddButton(Group1_Copy, null);
            Button8 = AddButton(Group1_Copy, null);

            // Измерения
            MultTab = AddRibbonTab(_Ribbon_);
            ribMultU = AddGroup(MultTab);
            Button2 = AddButton(ribMultU, null);
            ribMultU1 = AddButton(ribMultU, OnMult_1_U);
            MultU2 = AddButton(ribMultU, OnMult_2_U);
            Button3 = AddButton(ribMultU, null);
            ribSelectiv = AddButton(ribMultU, OnSelectiv);
            ribMultU_F = AddGroup(MultTab);
            Button20 = AddButton(ribMultU_F, null);
            MultU_F1 = AddButton(ribMultU_F, OnMult_1_U_F);
            MultU6 = AddButton(ribMultU_F, OnMult_2_U);
            Button24 = AddButton(ribMultU_F, null);
            MultU_Freq1 = AddButton(ribMultU_F, OnMult_1_U_Freq);
            MultI = AddGroup(MultTab);
            Button9 = AddButton(MultI, null);
            I_HF = AddButton(MultI, OnMult_I_HF);
            I_LF = AddButton(MultI, OnMult_I_LF);
            Button12 = AddButton(MultI, null);
            ribTimer = AddGroup(MultTab);
            Button10 = AddButton(ribTimer, null);
            Msec = AddButton(ribTimer, OnMSec);
            MultU4 = AddButton(ribTimer, null);
            Button11 = AddButton(ribTimer, null);
            ribMultUniversal = AddGroup(MultTab);
            Button13 = AddButton(ribMultUniversal, null);
            MultUni = AddButton(ribMultUniversal, OnMult_2_Uni);
            MultU3 = AddButton(ribMultUniversal, null);
            Button15 = AddButton(ribMultUniversal, null);
            spMin = new StackPanel();
            tbMin = new TextBox();
            spMin.Children.Add(tbMin);
            ribMultUniversal.Items.Add(spMin);

            // Контакты
            Contacts = AddRibbonTab(_Ribbon_);
            Internal = AddGroup(Contacts);
            Internal_In = AddButton(Internal, OnDigital_IN);
            Gen7 = AddButton(Internal, null);
            Gen8 = AddButton(Internal, null);
            Button19 = AddButton(Internal, null);
            Internal_Out = AddButton(Internal, OnDigital_OUT);
            External = AddGroup(Contacts);
            InOutContacts = AddButton(External, InOutContacts6432);
            Button21 = AddButton(External, null);
            Button22 = AddButton(External, null);
            Button23 = AddButton(External, null);

            // Настройка
            Setup = AddRibbonTab(_Ribbon_);
            Group_Find_And_Connect = AddGroup(Setup);
            Find_And_Connect = AddButton(Group_Find_And_Connect, OnFind_And_Conn);
            Setup_Param = AddButton(Group_Find_And_Connect, OnSetup);
            Check_Gen = AddButton(Group_Find_And_Connect, OnCheck_Gen);
            Check_Tests = AddButton(Group_Find_And_Connect, OnTests);
            Gen5 = AddButton(Group_Find_And_Connect, null);
            Gen6 = AddButton(Group_Find_And_Connect, null);
            Button14 = AddButton(Group_Find_And_Connect, null);
            Group_OnOff = AddGroup(Setup);
            On_Off = AddButton(Group_OnOff, null);
            Button16 = AddButton(Group_OnOff, null);
            Button17 = AddButton(Group_OnOff, null);
            Button18 = AddButton(Group_OnOff, null);
            Group_TEST = AddGroup(Setup);
            Test1 = AddButton(Group_TEST, Test1_Click);
            Gen4 = AddButton(Group_TEST, null);
            Gen9 = AddButton(Group_TEST, null);
            Button1 = AddButton(Group_TEST, null);
            Test2 = AddButton(Group_TEST, null);
            Test3 = AddButton(Group_TEST, null);
            Test4 = AddButton(Group_TEST, null);
            Group_Coef = AddGroup(Setup);
            btnLoadCoef = AddButton(Group_Coef, btnLoadCoef_Click);
            Button26 = AddButton(Group_Coef, null);
            Button27 = AddButton(Group_Coef, null);
            Button28 = AddButton(Group_Coef, null);
            btnSaveCoef = AddButton(Group_Coef, btnSaveCoef_Click);

            // Дополнительно
            AddTab = AddRibbonTab(_Ribbon_);
            Oscil = AddGroup(AddTab);
            Gen11 = AddButton(Oscil, null);
            Gen21 = AddButton(Oscil, null);
            Button41 = AddButton(Oscil, null);
            ribOscil_ADC1 = AddButton(Oscil, OnOscil_IN1);
            ribOscil_ADC2 = AddButton(Oscil, OnOscil_IN2);
            ribGen2_DC111 = AddButton(Oscil, OnGen_2_DC);
            ribOscil_ADC1_RMS = AddButton(Oscil, OnOscil_IN1_RMS);
            ribOscil_ADC2_RMS = AddButton(Oscil, OnOscil_IN2_RMS);
            Group1_Copy111 = AddGroup(AddTab);
            Button5111 = AddButton(Group1_Copy111, null);
            Button611 = AddButton(Group1_Copy111, null);
            Button711 = AddButton(Group1_Copy111, null);
            Button811 = AddButton(Group1_Copy111, null);
            Auto_prov_FP = AddGroup(AddTab);
            ribФП_затух_несогл_кабель = AddButton(Auto_prov_FP, On_A_FP_k);
            ribФП_затух_кабель = AddButton(Auto_prov_FP, OnZ_FP_k);
            ribФП_затух_линия = AddButton(Auto_prov_FP, OnZ_FP_l);
            ribФП_затух_несогл_линия = AddButton(Auto_prov_FP, On_Aнс_FP_l);
            Auto_prov = AddGroup(AddTab);
            Gen10 = AddButton(Auto_prov, null);
            Gen12 = AddButton(Auto_prov, null);
            Button25 = AddButton(Auto_prov, null);
            ribAutoAFC_IN1 = AddButton(Auto_prov, OnAutoAFC_IN1);
            ribOscil_ADC4 = AddButton(Auto_prov, OnOscil_IN2);
            ribGen2_DC1 = AddButton(Auto_prov, OnGen_2_DC);
            ribOscil_ADC1_RMS1 = AddButton(Auto_prov, OnOscil_IN1_RMS);
            ribAFC = AddButton(Auto_prov, OnAFC);
            ribAFC_T = AddButton(Auto_prov, OnAFC_T);
            ribAFC_T_N = AddButton(Auto_prov, OnAFC_T_N);
            ribAX = AddButton(Auto_prov, OnAX);
            ribRZ = AddButton(Auto_prov, OnRZ);
            ribPanorama = AddButton(Auto_prov, OnPanorama);

            // Протокол
            ProtocolTab = AddRibbonTab(_Ribbon_);
            Protocol = AddGroup(ProtocolTab);
            ribProtoclNew = AddButton(Protocol, FileNewButt_Click);
            ribProtoclLoad = AddButton(Protocol, FileLoadButt_Click);
            ribProtocolSave = AddButton(Protocol, FileSaveButt_Click);
            Export = AddGroup(ProtocolTab);
            ribProtoclWord = AddButton(Export, ribProtoclWord_Click);
            ribProtoclExcel = AddButton(Export, null);

            // Специальные программы
            spSpecProg = new Grid();
            Grid.SetRow(spSpecProg, 1);
            LayoutRoot.Children.Add(spSpecProg);
            spSpecProg_List = new Grid();
            spSpecProg.Children.Add(spSpecProg_List);
            prog_PVZU_E = new R64_PVZU_E.PVZU_E_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_PVZU_E);
            prog_PVZ_90 = new R64_PVZ_90.PVZ_90_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_PVZ_90);
            prog_AKA_KEDR_PRM = new R64_AKA_KEDR_PRM.AKA_KEDR_PRM_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_AKA_KEDR_PRM);
            prog_AKA_KEDR_PRD = new R64_AKA_KEDR_PRD.AKA_KEDR_PRD_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_AKA_KEDR_PRD);
            prog_ANKA_AVPA_PRM = new R64_ANKA_AVPA_PRM.ANKA_AVPA_PRM_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_ANKA_AVPA_PRM);
            prog_ANKA_AVPA_PRD = new R64_ANKA_AVPA_PRD.ANKA_AVPA_PRD_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_ANKA_AVPA_PRD);
            prog_UPKC_PRM = new R64_UPKC_PRM.UPKC_PRM_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_UPKC_PRM);
            prog_UPKC_PRD = new R64_UPKC_PRD.UPKC_PRD_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_UPKC_PRD);
            prog_PVZL = new R64_PVZL.PVZL_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_PVZL);
            prog_ALVEVEL_P3CK = new R64_ALVEVEL_P3CK.ALVEVEL_P3CK_SPEC_PROG();
            spSpecProg_List.Children.Add(prog_ALVEVEL_P3CK);

            // Ручной режим и состояние
            spHand = new StackPanel();
            Grid.SetRow(spHand, 2);
            LayoutRoot.Children.Add(spHand);
            tb_Status = AddTextBlock(spHand);
            tb_IP_Retom = AddTextBlock(spHand);
            tb_Status_Retom = AddTextBlock(spHand);
            tb_FileCoef = AddTextBlock(spHand);
            tb_LostPacket = AddTextBlock(spHand);
            tb_BadPacket = AddTextBlock(spHand);
            tb_newVer = AddTextBlock(spHand);

            spUpgrade = new StackPanel();
            spHand.Children.Add(spUpgrade);
            btnCancelDownload = new Button();
            spUpgrade.Children.Add(btnCancelDownload);
            DownloadBar = new ProgressBar();
            spUpgrade.Children.Add(DownloadBar);
            UserStateLabel = new Label();
            spUpgrade.Children.Add(UserStateLabel);
            BytesRecievedLabel = new Label();
            spUpgrade.Children.Add(BytesRecievedLabel);
            TotalBytesRecievedLabel = new Label();
            spUpgrade.Children.Add(TotalBytesRecievedLabel);

            LD_In1_600 = AddToggle(spHand);
            LD_In1_75 = AddToggle(spHand);
            LD_Gen1_600 = AddToggle(spHand);
            LD_Gen1_75 = AddToggle(spHand);
            LD_Gen1 = AddToggle(spHand);
            LD_Gen2 = AddToggle(spHand);
            LD_PowerSwitch = AddToggle(spHand);
            LD_PowerSwitch_Err = AddToggle(spHand);
            btn_SwitchPower = AddToggle(spHand);
            btn_SwitchPower.Click += btn_SwitchPower_Click;
            indErrConnectRetom = new common_proc.Controls.FlashButtonRG();
            spHand.Children.Add(indErrConnectRetom);
            RET_Ready = AddToggle(spHand);

            ExpanderLog = new Expander();
            LB_DEBUG = new ListBox();
            ExpanderLog.Content = LB_DEBUG;
            spHand.Children.Add(ExpanderLog);

            tb_demo = AddTextBlock(spHand);
            tb_FileCoefLoad = AddTextBlock(spHand);
        }

        /// <summary>
        /// Subscribes the handler without a null check, unlike AddButton; every call in
        /// InitializeComponent passes a non-null handler.
        /// </summary>
        private static RibbonApplicationMenuItem AddMenuItem(RibbonApplicationMenu menu, RoutedEventHandler click)
        {
            var item = new RibbonApplicationMenuItem();
            item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        private static RibbonTab AddRibbonTab(Ribbon ribbon)
        {
            var tab = new RibbonTab();
            ribbon.Items.Add(tab);
            return tab;
        }

        private static RibbonGroup AddGroup(RibbonTab tab)
        {
            var group = new RibbonGroup();
            tab.Items.Add(group);
            return group;
        }

        /// <summary>
        /// When click is null no handler is attached, which is how the placeholder buttons are
        /// made. Appending to group.Items means call order is the on-screen order within the group.
        /// </summary>
        private static RibbonButton AddButton(RibbonGroup group, RoutedEventHandler click)
        {
            var button = new RibbonButton();
            if (click != null)
                button.Click += click;
            group.Items.Add(button);
            return button;
        }

        /// <summary>
        /// Appends to the panel's Children, so in spHand each call places the new text block below
        /// the previously added controls.
        /// </summary>
        private static TextBlock AddTextBlock(Panel panel)
        {
            var text = new TextBlock();
            panel.Children.Add(text);
            return text;
        }

        /// <summary>
        /// Creates a toggle with no handler or content; callers attach events themselves, as is
        /// done for btn_SwitchPower.
        /// </summary>
        private static ToggleButton AddToggle(Panel panel)
        {
            var toggle = new ToggleButton();
            panel.Children.Add(toggle);
            return toggle;
        }
    }
}
