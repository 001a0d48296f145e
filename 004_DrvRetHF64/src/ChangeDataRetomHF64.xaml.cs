/*
 * A dialog for editing a device's number and network settings: IP address, gateway, mask and a
 * DHCP flag. The values live in string properties. SetData either fills the text boxes from a
 * RetomInformation record and copies them back into the properties, or, when given null, writes
 * the properties into the boxes. Saving copies the boxes into the properties and sends them as
 * messages with code 108.
 */
using proc_func_const;
using System;
using System.Windows;
using System.Windows.Controls;
using common_proc.Controls;
namespace DrvRetHF64
{
    public partial class ChangeDataRetomHF64 : WindowPribor
    {
        public string stNumRetom { get; set; }
        public string stIPRetom { get; set; }
        public string stIPGatewayRetom { get; set; }
        public string stIPMaskRetom { get; set; }
        bool _boDhcp;
        /// <summary>
        /// Each assignment also calls proc.UpdateDataFrameworkElement on cbDHCP.
        /// </summary>
        public bool boDHCP { get { return _boDhcp; } set { _boDhcp = value; proc.UpdateDataFrameworkElement(cbDHCP); } }

        public ChangeDataRetomHF64(GroupMediator Mediator = null)
        {
            mediator = Mediator;
            boDHCP = true;
            stNumRetom = "1200";
            stIPRetom = "10.0.10.0";
            stIPGatewayRetom = "10.0.0.1";
            stIPMaskRetom = "255.255.0.0";
            // InitializeComponent must run before SetData(null), because SetData writes the
            // default strings into the text boxes.
            InitializeComponent();
            SetData(null);
        }

        public ChangeDataRetomHF64()
        {
            InitializeComponent();
        }

        public void SetData(RetomInformation RI)
        {
            if (RI != null)
            {
                NUM_RETOMHF64.Text = RI.Number.ToString("0");
                // A null field in the record leaves that text box unchanged, and the property then
                // takes whatever the box already holds.
                if (RI.IPadress != null) IP_ADDRESS_RETOM.Text = RI.IPadress;
                if (RI.Gateway != null) IP_GATEWAY_RETOM.Text = RI.Gateway;
                if (RI.Mask != null) IP_MASK_RETOM.Text = RI.Mask;
                if (IP_ADDRESS_RETOM.Text != null) stIPRetom = IP_ADDRESS_RETOM.Text;
                if (IP_GATEWAY_RETOM.Text != null) stIPGatewayRetom = IP_GATEWAY_RETOM.Text;
                if (IP_MASK_RETOM.Text != null) stIPMaskRetom = IP_MASK_RETOM.Text;
                // DHCP is on only when the record's field is exactly "+".
                boDHCP = RI.DHCP == "+";
                stNumRetom = NUM_RETOMHF64.Text;
            }
            else
            {
                IP_ADDRESS_RETOM.Text = stIPRetom;
                IP_GATEWAY_RETOM.Text = stIPGatewayRetom;
                IP_MASK_RETOM.Text = stIPMaskRetom;
            }
        }

        private void onSave(object sender, RoutedEventArgs e)
        {
            stIPRetom = IP_ADDRESS_RETOM.Text;
            stIPGatewayRetom = IP_GATEWAY_RETOM.Text;
            stIPMaskRetom = IP_MASK_RETOM.Text;
            stNumRetom = NUM_RETOMHF64.Text;
            try
            {
                Int16.Parse(stNumRetom);
            }
            catch (Exception) { }
            // Sub-codes 108, 110, 111 and 128 carry a value. The last two messages carry none.
            SendMsg(108, 108, stIPRetom);
            SendMsg(108, 110, stIPGatewayRetom);
            SendMsg(108, 111, stIPMaskRetom);
            SendMsg(108, 128, boDHCP);
            SendMsg( 108, 109);
            SendMsg(108, 130);
        }

        private void cbDHCP_Click(object sender, RoutedEventArgs e)
        {
            boDHCP = cbDHCP.IsChecked.Value;
        }
    }
}
