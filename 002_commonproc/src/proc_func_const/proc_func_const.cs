/*
 * Declares shared numeric identifiers as long constants grouped by device or window. It also
 * declares a struct that bundles a 16-bit value, a WPF window reference, a byte buffer and a
 * single byte. Nothing here runs on its own: other code reads these constants and fills the
 * struct.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms.Design;

namespace proc_func_const
{
    /// <summary>
    /// Every member is const, so each value is copied into calling code at compile time; changing a
    /// number here needs every assembly that uses it to be recompiled.
    /// </summary>
    public struct WM {
        public const long ALL = 1;
        #region MAIN_WIN (10000);

        /// <summary>
        /// MAIN_WIN is the base of the MESSAGE block below, so MESSAGE_1 is 10001, the same value
        /// as TOMAIN_WIN.
        /// </summary>
        public const long MAIN_WIN = 10000;
        public const long TOMAIN_WIN = 10001;

        #endregion;
        #region FROM_RETOM_DRV
        public const long FROM_RETOM_DRV_WORK = 102;
        public const long FROM_RETOM_DRV_FIND = 103;
        public const long FROM_RETOM_DRV_FLASH = 104;
        #endregion;
        #region TO_DRV
        public const long DRV_WORK = 105;
        public const long DRV_FIND = 106;
        public const long DRV_FLASH = 107;
        public const long DRV = 108;
        #endregion;
        #region GENERATOR_OUT_1
        public const long GENERATOR_OUT_1 = 10;
        public const long TOGENERATOR_OUT_1 = 111;
        #endregion;
        #region GENERATOR_OUT_2
        public const long GENERATOR_OUT_2 = 70;
        public const long TOGENERATOR_OUT_2 = 171;
        #endregion;
        #region ADC1
        public const long ADC1 = 20;
        public const long FROM_ADC1 = 121;
        /// <summary>
        /// TOOSCIL_ADC1 is an alias equal to FROM_ADC1 (121), so the two cannot be told apart at
        /// runtime.
        /// </summary>
        public const long TOOSCIL_ADC1 = FROM_ADC1;
        #endregion;
        #region MULTIMETR_LF
        public const long MULTIMETR_LF = 30;
        public const long TOMULTIMETR_LF = 131;
        #endregion;
        #region ADC_TEST_1
        public const long ADC_TEST_1 = 40;
        public const long TOADC_TEST_1 = 140;
        #endregion;
        #region ADC_TEST_2
        public const long ADC_TEST_2 = 41;
        public const long TOADC_TEST_2 = 141;
        #endregion;
        #region ETH_TEST_1
        public const long ETH_TEST_1 = 50;
        public const long TOETH_TEST_1 = 15;
        #endregion;
        #region ETH_TEST_2
        public const long ETH_TEST_2 = 5;
        /// <summary>
        /// TOETH_TEST_2 has the same value as TOETH_TEST_1 (15), so a receiver cannot tell the two
        /// tests apart by this value alone, and both cannot be case labels in one switch.
        /// </summary>
        public const long TOETH_TEST_2 = 15;
        #endregion;
        #region ADC2
        public const long ADC2 = 80;
        public const long FROM_ADC2 = 180;
        #endregion;
        #region DIGITAL_IN_OUT
        public const long DIGITAL_IN_OUT = 90;
        public const long TODIGITAL_IN_OUT = 190;
        #endregion;
        #region MSEC
        public const long MSEC = 60;
        public const long FROMMSEC = 160;
        #endregion;
        #region  MESSAGE
        /// <summary>
        /// Most entries follow MESSAGE_n = MAIN_WIN + n; for example, MESSAGE_40 = 10001 + 39 =
        /// 10040.
        /// </summary>
        public const long MESSAGE_1 = (MAIN_WIN + 1);
        public const long MESSAGE_2 = (MESSAGE_1 + 1);
        public const long MESSAGE_3 = (MESSAGE_1 + 2);
        public const long MESSAGE_4 = (MESSAGE_1 + 3);
        public const long MESSAGE_5 = (MESSAGE_1 + 4);
        public const long MESSAGE_6 = (MESSAGE_1 + 5);

        public const long MESSAGE_7 = (MESSAGE_1 + 6);
        public const long MESSAGE_8 = (MESSAGE_1 + 7);
        public const long MESSAGE_9 = (MESSAGE_1 + 8);
        public const long MESSAGE_10 = (MESSAGE_1 + 9);
        public const long MESSAGE_11 = (MESSAGE_1 + 10);
        public const long MESSAGE_12 = (MESSAGE_1 + 11);

        public const long MESSAGE_13 = (MESSAGE_1 + 12);
        public const long MESSAGE_14 = (MESSAGE_1 + 13);
        public const long MESSAGE_15 = (MESSAGE_1 + 14);
        public const long MESSAGE_16 = (MESSAGE_1 + 15);
        public const long MESSAGE_17 = (MESSAGE_1 + 16);
        public const long MESSAGE_18 = (MESSAGE_1 + 17);

        public const long MESSAGE_19 = (MESSAGE_1 + 18);
        public const long MESSAGE_20 = (MESSAGE_1 + 19);
        public const long MESSAGE_21 = (MESSAGE_1 + 20);
        public const long MESSAGE_22 = (MESSAGE_1 + 21);
        public const long MESSAGE_23 = (MESSAGE_1 + 22);
        public const long MESSAGE_24 = (MESSAGE_1 + 23);

        public const long MESSAGE_25 = (MESSAGE_1 + 24);

        /// <summary>
        /// MESSAGE_26 is set to MESSAGE_2 (10002) rather than MESSAGE_1 + 25, so no MESSAGE_n has
        /// the value 10026, and MESSAGE_26 and MESSAGE_2 cannot be separate case labels in one
        /// switch.
        /// </summary>
        public const long MESSAGE_26 = MESSAGE_2;
        public const long MESSAGE_27 = (MESSAGE_1 + 26);
        public const long MESSAGE_28 = (MESSAGE_1 + 27);
        public const long MESSAGE_29 = (MESSAGE_1 + 28);
        public const long MESSAGE_30 = (MESSAGE_1 + 29);
        public const long MESSAGE_31 = (MESSAGE_1 + 30);

        public const long MESSAGE_32 = (MESSAGE_1 + 31);
        public const long MESSAGE_33 = (MESSAGE_1 + 32);
        public const long MESSAGE_34 = (MESSAGE_1 + 33);
        public const long MESSAGE_35 = (MESSAGE_1 + 34);
        public const long MESSAGE_36 = (MESSAGE_1 + 35);
        public const long MESSAGE_37 = (MESSAGE_1 + 36);

        public const long MESSAGE_38 = (MESSAGE_1 + 37);
        public const long MESSAGE_39 = (MESSAGE_1 + 38);
        public const long MESSAGE_40 = (MESSAGE_1 + 39);
        /// <summary>
        /// MESSAGE_LOCAL (100000) lies well above MESSAGE_40 (10040), outside the 10001–10040 range
        /// of the numbered messages.
        /// </summary>
        public const long MESSAGE_LOCAL = 100000;

        #endregion;
    }

    /// <summary>
    /// As a value type, assigning or passing this struct copies CS and bArrSost, but every copy
    /// still refers to the same Window object and the same buf array, so writes into buf are seen
    /// through all copies.
    /// </summary>
    public struct strucFlash
    {
        public ushort CS;
        public System.Windows.Window wnd;
        /// <summary>
        /// In a default-constructed instance, buf and wnd are null and the two numeric fields are
        /// zero, so readers must check for null before use.
        /// </summary>
        public byte[] buf;
        public byte bArrSost;
    }

}
