using proc_func_const;

namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
        /// <summary>
        /// Прибор АЦП2 (второй параметр StartIn2): 2 - Iвч.
        /// </summary>
        public enum Id_Input2 : byte
        {
            RETOM_IN2_IWCH = 2,
        }

        /// <summary>
        /// Количество измерений АЦП1 (20/56), как iTizm 3 в StartIn1_U.
        /// </summary>
        public enum Id_Start_Mode : uint
        {
            RETOM_UCH_IN11 = 48,
        }

        /// <summary>
        /// Рабочий режим (true) или демо (false) для программы iNumber: свидетель программ прибора
        /// через GetSP, с блоком дат, если прибор его прислал (как в окне "О программе").
        /// </summary>
        public bool DriverWorkRegim(int iNumber)
        {
            RetomHF64_Parameters par = _RetomHF64_Parameters_;
            return par != null && par.GetSP(iNumber, (byte)(par.btSP_DATE != null ? 1 : 0));
        }

        /// <summary>
        /// Выбранный прибор становится RI: рабочий канал шлёт на его IP адрес; прибор запускаем (108/105).
        /// </summary>
        public void AcceptRetom(RetomInformation retomInfo)
        {
            if (retomInfo == null)
                return;
            RI = retomInfo;
            SendMsg(10001, 100);
            SendMsg(108, 105);
        }

        /// <summary>
        /// Отпускаем прибор: null или сам выбранный прибор (тот же IP) сбрасывают RI.
        /// </summary>
        public void DeAcceptRetom(RetomInformation retomInfo)
        {
            RetomInformation ri = RI;
            if (ri == null || (retomInfo != null && retomInfo != ri && retomInfo.IPadress != ri.IPadress))
                return;
            ri.IsAccept = false;
            RI = null;
            SendMsg(10001, 100);
        }
    }
}
