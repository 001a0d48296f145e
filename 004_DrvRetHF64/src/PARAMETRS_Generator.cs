using System;

namespace DrvRetHF64
{
    /// <summary>
    /// Settings of generator 1 as last requested (before calibration). Null means not set.
    /// </summary>
    public struct PARAMETRS_Generator1
    {
        public Double? dFreq1, dFreq2, dVoltage;
        public byte? bRout;             // 1 - 75 Ом, 2 - 600 Ом
        public byte? bRegim;            // 0 - синусоида, 1 - прямоугольник, 3 - два синуса
        public byte? bManipul, bManipul_Sinchro;
        public Boolean? bOn;
        public bool boSetU;             // уровень задан, ответ генератора ещё не пришёл
    }

    /// <summary>
    /// Settings of generator 2 (AC or DC output).
    /// </summary>
    public struct PARAMETRS_Generator2
    {
        public Double? dFreq, dVoltage_AC, dVoltage_DC;
        public byte? bRegim;
        public Boolean? bOn;
    }

    /// <summary>
    /// Discrete inputs: auto sending period and contact states (bit per contact).
    /// </summary>
    public struct PARAMETRS_DIGITAL_IN
    {
        public Boolean? boStartAuto;
        public UInt32 uiTime;
        public byte? bSostK, bPrevSostK;
    }

    /// <summary>
    /// Discrete outputs K1/K2: state (bit per contact) and switching times, s.
    /// </summary>
    public struct PARAMETRS_DIGITAL_OUT
    {
        public byte? bSostK;
        public Double K1_Fall, K1_Rise, K2_Fall, K2_Rise;
    }

    /// <summary>
    /// Outputs of the 6/12-bit discrete mode.
    /// </summary>
    public struct PARAMETRS_DIGITAL6432_OUT
    {
        public UInt16? bSostK_1, bSostK_2;
    }
}
