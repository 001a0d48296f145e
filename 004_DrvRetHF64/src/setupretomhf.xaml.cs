/*
 * A settings window for the device, built on WindowPribor, with eight check-box options and
 * buttons for zero calibration and for saving coefficients. Each option is a property backed by a
 * private field. Its setter stores the value and then refreshes the matching check box, so a
 * change made in code shows up on screen. The constructor can subscribe the window to a
 * GroupMediator. The button handlers show message boxes and send numeric message and command pairs
 * through SendMsg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using proc_func_const;

namespace DrvRetHF64
{    
    public partial class SetupRetomHF : WindowPribor
    {     
        /// <summary>
        /// Backing fields for the check-box properties below; the bindings read them through the
        /// public getters.
        /// </summary>
        private Boolean _boTD_IN1;
        private Boolean _boTD_OUT1;
        private Boolean _boTD_OUT2;
        private Boolean _boMakeCorrectUIF;
        private Boolean _boMakeSetupZero;
        private Boolean _boSoundKontakt;
        private Boolean _boConnectLastRetomHF;
        private Boolean _boLoadKoefFromRetom;
    
        /// <summary>
        /// The setter calls the inherited UpdateDataFrameworkElement with its check box, which must
        /// already exist, so it should only be set after InitializeComponent has run.
        /// </summary>
        public Boolean boTD_IN1
        {
            get { return _boTD_IN1; }
            set
            {
                _boTD_IN1 = value;
                UpdateDataFrameworkElement(cbTD_IN1);
            }
        }

        public Boolean boTD_OUT1
        {
            get { return _boTD_OUT1; }
            set
            {
                _boTD_OUT1 = value;
                UpdateDataFrameworkElement(cbTD_OUT1);
            }
        }

        public Boolean boTD_OUT2
        {
            get { return _boTD_OUT2; }
            set
            {
                _boTD_OUT2 = value;
                UpdateDataFrameworkElement(cbTD_OUT2);
            }
        }

        public Boolean boMakeCorrectUIF
        {
            get { return _boMakeCorrectUIF; }
            set
            {
                _boMakeCorrectUIF = value;
                UpdateDataFrameworkElement(cbMakeCorrectUIF);
            }
        }

        /// <summary>
        /// Unlike the first four properties, this one and the three after it refresh the IsChecked
        /// binding directly. They do nothing when the check box has not been created yet or has no
        /// binding, so setting them early is harmless.
        /// </summary>
        public Boolean boMakeSetupZero
        {
            get { return _boMakeSetupZero; }
            set
            {
                _boMakeSetupZero = value;
                if (cbMakeSetupZero != null)
                {
                    BindingExpression b = cbMakeSetupZero.GetBindingExpression(CheckBox.IsCheckedProperty);
                    if (b != null)
                        b.UpdateTarget();
                }
            }
        }

        public Boolean boSoundKontakt
        {
            get { return _boSoundKontakt; }
            set
            {
                _boSoundKontakt = value;
                if (cbSoundKontakt != null)
                {
                    BindingExpression b = cbSoundKontakt.GetBindingExpression(CheckBox.IsCheckedProperty);
                    if (b != null)
                        b.UpdateTarget();
                }
            }
        }
        public Boolean boConnectLastRetomHF
        {
            get { return _boConnectLastRetomHF; }
            set
            {
                _boConnectLastRetomHF = value;
                if (cbConnectLastRetomHF != null)
                {
                    BindingExpression b = cbConnectLastRetomHF.GetBindingExpression(CheckBox.IsCheckedProperty);
                    if (b != null)
                        b.UpdateTarget();
                }
            }
        }
        public Boolean boLoadKoefFromRetom
        {
            get { return _boLoadKoefFromRetom; }
            set
            {
                _boLoadKoefFromRetom = value;
                if (cbLoadKoefFromRetom != null)
                {
                    BindingExpression b = cbLoadKoefFromRetom.GetBindingExpression(CheckBox.IsCheckedProperty);
                    if (b != null)
                        b.UpdateTarget();
                }
            }
        }


        /// <summary>
        /// Mediator is optional; with null the window is never subscribed, so it gets no messages
        /// through ReceiveMsg.
        /// </summary>
        public SetupRetomHF(GroupMediator Mediator = null)
        {
            // Must come first because the setters below touch controls that InitializeComponent
            // creates.
            InitializeComponent();
            // The chained assignment runs right to left, so the setters fire in this order:
            // boTD_IN1, then boTD_OUT2, then boTD_OUT1, each refreshing its own check box.
            boTD_OUT1 = boTD_OUT2 = boTD_IN1 = true;

            mediator = Mediator;
            if (mediator != null)
                mediator.SignOnMsg(ReceiveMsg);
        }

        /// <summary>
        /// Adds nothing of its own and hands every argument, including the optional ones, to the
        /// base handler.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }

        private void btnSaveZeroKoef_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxEx.Show("Подождите 10 сек. происходит запись текущих коэффициентов в ПЗУ РетомаВЧ64", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 10000, true);
            // The message box is shown first, with the arguments 10000 and true, and the 108/109
            // pair is sent only after Show returns.
            SendMsg(108L, 109L, null, null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window instance alive so it can be shown again; the OK handler does
            // the same.
            Hide();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void btnMakeCalibrZeroKoef_Click(object sender, RoutedEventArgs e)
        {
            // The two calibration prompts are independent: the second one is asked whatever the
            // answer to the first.
            if (MessageBoxEx.Show("Произвести калибровку нуля для Вход1?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.Yes)
            {
                SendMsg(20L, 55L, null, null);
                MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля Вход1", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 10000, true);
            }
            if (MessageBoxEx.Show("Произвести калибровку нуля для входов Uвч, Uнч, Iвч и Iнч?\n\nВремя калибровки ~30 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, 5000, false) == MessageBoxResult.Yes)
            {
                SendMsg(80L, 55L, null, null);
                MessageBoxEx.Show("Подождите 30 сек. производится калибровка нуля для входов Uвч, Uнч, Iвч и Iнч", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 30000, true);
            }
        }
    }

    public class CustomControl1 : Control
    {
        static CustomControl1()
        {
            // Makes WPF look for a default style keyed by this type, usually in the theme's
            // Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomControl1), new FrameworkPropertyMetadata(typeof(CustomControl1)));
        }
    }
}
