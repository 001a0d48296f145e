/*
 * Holds one row of the check-27 table: a number, an alternating-colour flag, a check-box flag,
 * eleven text columns and a matching read-only flag for each column. The constructor fills all of
 * them at once, marking every column read-only and deriving the colour flag from the row number.
 */
#region using
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Security.Permissions;
using common;
#endregion


namespace R64_ANKA_AVPA_PRM
{
public class ListParamProverka_check_27
{
 

    /// <summary> Возможность ввода параметров  </summary>
    public bool Isbinding
    {
        set;
        get;
    }

    #region
    /// <summary>
    /// Номер
    /// </summary>
    public byte bNum { set; get; }

    /// <summary>
    /// Чередование цвета 
    /// </summary>
    public bool bg { set; get; }

    public string Col_1 { set; get; }

    public bool cbC { set; get; }

    public string Col_2 { set; get; }
    public string Col_3 { set; get; }
    public string Col_4 { set; get; }
    public string Col_5 { set; get; }
    public string Col_6 { set; get; }
    public string Col_7 { set; get; }
    public string Col_8 { set; get; }
    public string Col_9 { set; get; }
    public string Col_10 { set; get; }
    public string Col_11 { set; get; }

    public bool boReadOnly_1 { set; get; }
    public bool boReadOnly_2 { set; get; }
    public bool boReadOnly_3 { set; get; }
    public bool boReadOnly_4 { set; get; }
    public bool boReadOnly_5 { set; get; }
    public bool boReadOnly_6 { set; get; }
    public bool boReadOnly_7 { set; get; }
    public bool boReadOnly_8 { set; get; }
    public bool boReadOnly_9 { set; get; }
    public bool boReadOnly_10 { set; get; }
    public bool boReadOnly_11 { set; get; }
    #endregion
 
    /// <summary>
    /// Only the number and first column are required; cbC defaults to false and columns 2 to 11 to
    /// a single space, so omitted cells hold a space rather than null or empty text.
    /// </summary>
    public ListParamProverka_check_27(byte _bNum, string _Col_1 , bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " ", string _Col_6 = " ", string _Col_7 = " ", string _Col_8 = " ", string _Col_9 = " ", string _Col_10 = " ", string _Col_11 = " ")
    {
        Isbinding = false;

        // Every column starts read-only whatever the arguments are; a caller must clear individual
        // flags after construction to make a cell editable.
        boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = boReadOnly_4 = boReadOnly_5 = boReadOnly_6 = boReadOnly_7 = boReadOnly_8 = boReadOnly_9 = boReadOnly_10 = boReadOnly_11 = true ;

        bNum = _bNum;
        // Even numbers set bg: number 4 gives true and 5 gives false, so consecutive rows
        // alternate.
        bg = (bNum % 2 == 0);
        Col_1 = _Col_1;
        cbC = _cbC;
        Col_2 = _Col_2;
        Col_3 = _Col_3;
        Col_4 = _Col_4;
        Col_5 = _Col_5;
        Col_6 = _Col_6;
        Col_7 = _Col_7;
        Col_8 = _Col_8;
        Col_9 = _Col_9;
        Col_10 = _Col_10;
        Col_11 = _Col_11;
    }
}
}
