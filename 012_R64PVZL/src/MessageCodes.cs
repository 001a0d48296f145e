namespace R64_PVZL
{
    /// <summary>
    /// Codes of check_27 (named by it alone). Where another file writes the same message as a literal it
    /// takes that number: 90/39 the output relay (011 check_29 btnOnOff_K: SendMsg(90, 39, b)), 10001/1 the
    /// log, 10005 with 901/902 a check started/stopped (check_31 here), 20/901 the ADC1 start (check_34_1),
    /// 180 the ADC2 reading (with 121, check_27's MessagesSingleADC1, and command 35).
    /// </summary>
    public enum MessagesFromPrograms : long { UserInterfaceY = 90, Protokol = 10001, ShowProverka = 10005 }
    public enum CommandsFromInterface : long { Gen_Rin_Amp_max_OnOff = 39 }
    public enum ProtocolParam : long { implementation = 1 }
    public enum CommandsInterfaceY : long { Start = 901, Stop = 902 }
    public enum TypeConnectMessages : long { FromLogic = 20 }
    public enum CommandsFromPCA : uint { StartADC1 = 901 }
    public enum IDrvMessages : long { MessagesDAC2 = 180 }

    /// <summary>The instrument's set-up replies check_27 lists beside the RMS reading (35) and ignores; distinct.</summary>
    public enum CommandsMessagesFromConfigurationDevice : long
    {
        IzmeritelSetting = 10171, GeneratorSetting = 10172, IzmeritelOff = 10173, GeneratorOff = 10174,
    }

    /// <summary>Registry slots (proc.Get/SetReesterData) of the last graph file and the saved picture (002's Constants.Reestr numbers).</summary>
    public enum RecordParam : byte { EReesterData_Graph_file = 43, EReesterData_save_graph_file = 44 }

    /// <summary>
    /// check_27's measuring input (its iCheckPribor, StartIn2's and CalcPredelAuto's numbers: 0 Uнч with the
    /// 3/300 V ranges, 2 the current with 100 mA/1 A, 3 Uвч with 1/100 V); 1 shows no ranges; the _short forms
    /// (one range only) are distinct.
    /// </summary>
    public enum IzmeritelPribor : int { GZ110 = 1, GZ111 = 0, GZ112 = 2, GZ113 = 3, GZ112_short = 12, GZ113_short = 13 }

    /// <summary>
    /// Codes of the panel (PVZL_SPEC_PROG): around a check's dialog 011's panel sends 10001/69 (busy) and
    /// 10001/70 (ready) at the same points, so these take those numbers.
    /// </summary>
    public enum MessageType : long { ToolBarEnable = 10001 }
    public enum CommandType : long { MainWinEnable = 69, MainWinDisable = 70 }
}
