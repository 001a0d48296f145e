/*
 * Holds one device's identity, network and ADC drift values as volatile uint fields, so a value
 * written on one thread is read fresh on another. The constructor zeroes the identity and network
 * fields and sets every drift value to 2048.
 */
using System.Windows.Forms;
using common_proc;
namespace DrvRetHF64
{
public class RetomHF64Data
{
    public volatile uint retomID;
    public volatile uint date;
    public volatile uint revision;
    public volatile uint retomIP;
    public volatile uint retomGW;
    public volatile uint retomNetMask;

    //ADC_K
    public volatile uint adc1_Drift1V;
    public volatile uint adc1_Drift100V;
    public volatile uint adc2_IHFDrift100mA;
    public volatile uint adc2_IHFDrift1A;
    public volatile uint adc2_ULFDrift3V;
    public volatile uint adc2_ULFDrift300V;
    public volatile uint adc2_ILFDrift;
    public volatile uint adc2_UHFDrift;

    public RetomHF64Data()
    {
        retomID = 0;
        date = 0;
        revision = 0;
        retomIP = 0;
        retomGW = 0;
        retomNetMask = 0;
        adc1_Drift1V = adc1_Drift100V = adc2_IHFDrift100mA = adc2_IHFDrift1A = adc2_ULFDrift3V = adc2_ULFDrift300V = adc2_ILFDrift = adc2_UHFDrift = 2048u;
    }
}
}
