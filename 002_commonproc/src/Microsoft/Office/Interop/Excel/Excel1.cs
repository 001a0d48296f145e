namespace Microsoft.Office.Interop.Excel
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Коллекция открытых книг Microsoft Office Excel.
    /// </summary>
    [ComImport]
    [DefaultMember("_Default")]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Создает новую книгу и добавляет ее в конец коллекции Workbooks.
        /// </summary>
        /// 
        ///<param name="Template">
        /// Не обязательное. Объект типа Variant. Если в этот аргумент включить имя существующего файла шаблона, Microsoft Excel создаст
        /// новую книгу на основе соответствующего шаблона. Если этот аргумент не указан, создается новая пустая книга (даже если задан
        /// аргумент XlWBATemplate). Если аргумент Template принадлежит типу XlWBATemplate, создается шаблон указанного типа.
        ///</param>
        /// 
        ///<returns>
        /// Возвращает объект Workbook, представляющий вновь созданную книгу.
        ///</returns>
        [LCIDConversion(1)]
        [DispId(0xb5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Template);
    }

    /// <summary>
    /// This is a local copy of Excel's XlBorderWeight, embedded through TypeIdentifier. The runtime
    /// matches it with other embedded copies by the scope GUID and full type name, so neither may
    /// change. Members go to Excel as their integer values, which are Excel's own numbers and not a
    /// sequence. Don't renumber them or add values Excel doesn't define.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlBorderWeight")]
    public enum XlBorderWeight
    {
        /// <summary>
        /// xlMedium has a negative value, so a weight can't be range-checked as 1 to 4.
        /// </summary>
        xlMedium = -4138,
        xlHairline = 1,
        /// <summary>
        /// BorderAround declares xlThin as its default Weight, so it applies when a C# caller omits
        /// that argument.
        /// </summary>
        xlThin = 2,
        xlThick = 4
    }

    /// <summary>
    /// This embedded copy of XlColorIndex holds only the two special values. A palette index from 1
    /// to 56 is passed by casting the int, for example (XlColorIndex)3, since an enum variable can
    /// hold any value of its underlying type.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlColorIndex")]
    public enum XlColorIndex
    {
        /// <summary>
        /// This is the ColorIndex that BorderAround receives when the argument is omitted.
        /// </summary>
        xlColorIndexAutomatic = -4105,
        xlColorIndexNone = -4142,
    }

    /// <summary>
    /// Диапазон ячеек листа книги Microsoft Office Excel.
    /// </summary>
    [Guid("00020846-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface Range : IEnumerable
    {
        /// <summary>
        /// Добавляет границу вокруг диапазона и задает для нее стиль линии, толщину и цвет.
        /// </summary>
        /// 
        ///<param name="LineStyle">
        /// Не обязательное. Объект типа Variant. Значение константы XlLineStyle, определяющее новый стиль линии границы.
        ///</param>
        ///
        ///<param name="Weight">
        /// Не обязательное. Объект типа Variant. Значение константы XlBorderWeight, определяющее новую толщину линии границы.
        ///</param>
        ///
        ///<param name="ColorIndex">
        /// Не обязательное. Объект типа Variant. Новый индекс цвета для границ. Значением может быть любое число от 1 до 56, либо константа
        /// xlColorIndexAutomatic или xlColorIndexNone. Если этот аргумент опущен, значение не изменяется. Если параметр Color также задан,
        /// используется он.
        ///</param>
        /// 
        ///<param name="Color">
        /// Не обязательное. Объект типа Variant. Новый цвет для границы. Значение должно быть целым числом, предназначенным для представления
        /// цвета в модели цветов RGB, либо константой XlRgbColor. Если этот аргумент опущен, значение не изменяется. Если заданы и параметр
        /// Color, и параметр ColorIndex, используется параметр Color.
        ///</param>
        /// 
        /// 
        /// ## Примечания
        /// 
        /// Метод BorderAround возвращает пустое значение, если объект Range состоит из нескольких ячеек или областей, за исключением случаев, когда все ячейки и области имеют одинаковый тип линии, толщину линии и цвет.
        [DispId(0x42b)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object BorderAround([In, Optional, MarshalAs(UnmanagedType.Struct)] object LineStyle, [In, Optional, DefaultParameterValue(XlBorderWeight.xlThin)] XlBorderWeight Weight, [In, Optional, DefaultParameterValue(XlColorIndex.xlColorIndexAutomatic)] XlColorIndex ColorIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Color);
        /// <summary>
        /// Диапазон ячеек листа книги Microsoft Office Excel. Для получения дополнительных сведений см. раздел Range вспомогательной документации.
        /// </summary>
        /// <param name="RowIndex">Объект типа Variant.</param>
        /// <param name="ColumnIndex">Не обязательное. Объект типа Variant.</param>
        /// 
        /// 
        /// ## Примечания
        /// 
        /// Подстрочное выражение может содержать числовую или строковую запись.
        /// Числовая запись представляет отдельные ячейки на листе в виде целых чисел: 1,1 — ячейка A1, 1,2 — ячейка B1 и так далее.
        /// Если вторая часть выражения пуста, оно относится ко всем столбцам или строкам указанной ячейки или диапазона.
        /// Например, если исходному диапазону соответствует строка 4:7, а подстрочное выражение имеет вид [, 1], результат вычислений дает столбец A.
        /// В строковой записи применяется синтаксис ссылок на лист, как показано в следующем примере. Все строковые обозначения должны задаваться в синтаксисе A1, включая имена диапазонов. Именованные диапазоны должны быть первой частью любых запрошенных ссылок.
        /// Свойство Default объекта Range состоит в том, чтобы быть списком коллекции Cells. Свойство Default объекта Sheets состоит в том, чтобы быть списком коллекции Worksheets.
        [IndexerName("_Default"), DispId(0)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [DispId(0)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [param: In, Optional, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// Возвращает ячейку или диапазон ячеек, расположенных на указанном расстоянии от верхнего левого угла указанного диапазона.
        /// </summary>
        /// 
        /// <param name="RowOffset">
        /// Не обязательное. Объект типа Variant. Необходимое смещение левой верхней ячейки исходного диапазона по вертикали (количество строк
        /// может быть положительным или отрицательным). Если этот аргумент опущен, используется 0.
        /// </param>
        /// 
        /// <param name="ColumnOffset">
        /// Не обязательное. Объект типа Variant. Необходимое смещение левой верхней ячейки исходного диапазона по горизонтали (количество столбцов
        /// может быть положительным или отрицательным). Если этот аргумент опущен, используется 0.
        /// </param>
        /// 
        /// <returns>Запрашиваемый диапазон ячеек.</returns>
        [DispId(0xfe)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range get_Offset([In, Optional, MarshalAs(UnmanagedType.Struct)] object RowOffset, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnOffset);
        /// <summary>
        /// Range is declared IDispatch-only, so each member is called through IDispatch by its
        /// DispId. These IDs must match Excel's, and the order of declaration doesn't matter.
        /// Select returns an untyped Variant.
        /// </summary>
        [DispId(0xeb)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Select();
        /// <summary>
        /// Value is read through a method because it takes the optional RangeValueDataType
        /// argument. Omit that argument for the plain cell value. Reading a range of several cells
        /// returns a 1-based two-dimensional array, not a single value.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType);
        /// <summary>
        /// This writes Value under the same DispId 6 as get_Value. p1 carries the data to store,
        /// and RangeValueDataType may stay omitted.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void set_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object p1);
    }

    /// <summary>
    /// Диаграмма на листе диаграммы либо внедренная диаграмма. Для получения дополнительной информации см. раздел Chart Вспомогательной документации.
    /// </summary>
    [ComImport]
    [Guid("000208D6-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Chart
    {
        /// <summary>
        /// LCIDConversion(0) makes the runtime supply the locale ID as the first unmanaged
        /// argument, so the getter takes no managed argument.
        /// </summary>
        [DispId(80)]
        ChartArea ChartArea { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(80)] [LCIDConversion(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// LCIDConversion(1) has the runtime insert the locale ID after Index. The result is an
        /// untyped IDispatch object, so callers cast it to the interface they use.
        /// </summary>
        [DispId(68)]
        [LCIDConversion(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object SeriesCollection([In, Optional, MarshalAs(UnmanagedType.Struct)] object Index);
        [DispId(0x578)]
        XlChartType ChartType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x578)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x578)] [param: In] set; }
    }


    /// <summary>
    /// Представляет полное приложение Microsoft Office Excel в виде прикладной модели программирования.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Application
    {
        /// <summary>
        /// Возвращает активную ячейку.
        /// </summary>
        /// 
        /// <returns>
        /// Возвращает объект Range, представляющий активную ячейку.
        /// </returns>
        [DispId(305)]
        Range ActiveCell { [DispId(305)] [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Возвращает диаграмму, сейчас открытую в окне, или выбранную диаграмму. Если нет ни одного открытого или выбранного листа
        /// диаграммы, возвращает значение Nothing.
        /// </summary>
        /// 
        /// <returns>
        /// Таким образом, если открыты (или выбраны) и лист, и диаграмма, свойство ActiveChart возвращает диаграмму, а свойство
        /// ActiveSheet — лист.
        /// </returns>
        [DispId(0xb7)]
        Chart ActiveChart { [DispId(0xb7)] [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Возвращает объект, представляющий лист, который в настоящее время открыт в окне (то есть активный лист). Если на экран не выведен ни один лист, свойство возвращает значение Nothing.
        /// </summary>
        [DispId(307)]
        object ActiveSheet { [DispId(307), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// This returns all columns of the active sheet as one Range.
        /// </summary>
        [DispId(0xf1)]
        Range Columns { [DispId(0xf1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Диапазон ячеек листа книги Microsoft Office Excel. Для получения дополнительных сведений см. раздел Range вспомогательной документации.
        /// </summary>
        /// <param name="Cell1">Объект типа Variant, необходимый.</param>
        /// <param name="Cell2">Не обязательное. Объект типа Variant.</param>
        /// 
        /// ## Remarks
        /// 
        /// The required Cell1 argument is a Variant value that names the range you want, using A1-style notation. The range must be on the sheet; it can't refer to a range on some other sheet. You can use defined names in this argument.
        /// 
        /// If you omit the optional Cell2 argument, this property returns a Range object that represents the range referred to in Cell1. If you specify both Cell1 and Cell2, it returns a Range object that represents the range from one corner of Cell1 to the opposite corner of Cell2.
        /// 
        /// For example, Range("A1");Range("A1:B5"); and Range("A1", "B5") all return a Range object. The first two forms are equivalent, but the third form refers to the range from cell A1 to cell B5.
        [IndexerName("Range")]
        [DispId(0xc5)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2] { [DispId(0xc5)] [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x23c)]
        Workbooks Workbooks { [DispId(0x23c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// DispId 0 is the COM default-value member. It is read when the Application object itself
        /// is taken as a value.
        /// </summary>
        [DispId(0)]
        string _Default { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Version is a string, not a number, so parse it before comparing. Text comparison orders
        /// a one-digit major number after a two-digit one.
        /// </summary>
        [DispId(0x188)]
        string Version { [DispId(0x188)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] get; }
        /// <summary>
        /// An Excel instance started through automation stays hidden until Visible is set to true.
        /// </summary>
        [DispId(0x22e)]
        bool Visible { [DispId(0x22e), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x22e), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// The members below complete this local copy: the types its interfaces name and the coclass
    /// that `new Application()` creates. Calls C# source can't declare (indexed Range/Offset, Value,
    /// ActiveSheet.Shapes) are made through dynamic on the created object.
    /// </summary>
    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbook { }

    [ComImport]
    [Guid("000208D6-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Chart : _Chart { }

    [ComImport]
    [Guid("000208CC-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface ChartArea
    {
        [DispId(0x7f)]
        double Left { [DispId(0x7f)] get; [DispId(0x7f)] set; }
        [DispId(0x7e)]
        double Top { [DispId(0x7e)] get; [DispId(0x7e)] set; }
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlChartType")]
    public enum XlChartType
    {
        xlXYScatterSmooth = 72
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlLineStyle")]
    public enum XlLineStyle
    {
        xlContinuous = 1
    }

    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : _Application { }

    [ComImport]
    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass { }
}
