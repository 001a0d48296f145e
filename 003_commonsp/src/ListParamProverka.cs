/*
 * Holds the results of one test run: parameter values and graph entries as string lists, three
 * point series for plotting, and the test number, start time and start conditions. Absent values
 * are filled with placeholder names such as "P3_1" and "G3_1". The report expansion in proc_sp
 * leaves P placeholders unrounded and turns G placeholders into the default image. CheckColl pads
 * the lists back to the configured counts, while Clear and Init reset them. WriteParametrs_RETOM
 * stores the start data as one XML element.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

using System.Windows;

using proc_func_const;

namespace common_sp
{
    //--------------
    //class ListParamProverka
    // хранение результатов проверок и их обработка
    //--------------
    public class ListParamProverka
    {
        #region members
        /// <summary>
        /// Three independent point series. Each AddGraphPoint/InsertGraphPoint variant appends to
        /// one of them and recreates it first if it is null, and Clear empties all three.
        /// </summary>
        public ObservableCollection<Point> CollectionPoints;
        public ObservableCollection<Point> CollectionPoints2;
        public ObservableCollection<Point> CollectionPoints3;

        #endregion

        #region public fields и Properties
        /// <summary>
        /// Int32.MinValue and DateTime.MinValue mean "not yet set". WriteParametrs_RETOM writes
        /// them as they are.
        /// </summary>
        public int NumberRetomProv = int.MinValue;
        public DateTime DateTimeProv = DateTime.MinValue;

        //данные с условиями запуска проверки
        public RetomInformation RI_LasrStartProv = null;  

        /// <summary>
        /// Reports address entries by 1-based position, so order matters: item n is read from index
        /// n-1.
        /// </summary>
        public StringCollection CollectionParam { get; set; } //параметры в тестах или dll
        public StringCollection CollectionGraph { get; set; } //графики в тестах или dll
        //
        public UInt32 byNumberProv { get; set; }  //номер проверки
        /// <summary>
        /// Target sizes used only when padding with placeholders. Lists longer than these counts
        /// are never truncated.
        /// </summary>
        public UInt32 byCountParam { get; set; }  //число параметров
        public UInt32 byCountGraph { get; set; }  //число графиков
        //
        #endregion

        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        //
        public ListParamProverka(UInt32 byNumber_ = 0, UInt32 byCountParam_ = 0, UInt32 byCountGraph_ = 0, params string[] values)
        {
            //конструктор класса ListParamProverka 

            NumberRetomProv = Int32.MinValue;
            //
            RI_LasrStartProv = null; //null - данные о условиях запуска не заполнены

            //время запуска еще не определено
            DateTimeProv = System.DateTime.MinValue;

            //число графиков
            byCountGraph = byCountGraph_;
            //число параметров
            byCountParam = byCountParam_;

            //первоначальная инициализация 
            CollectionParam = new StringCollection();
            CollectionGraph = new StringCollection();
            //
            CollectionPoints = new ObservableCollection<Point>();
            CollectionPoints2 = new ObservableCollection<Point>();
            CollectionPoints3 = new ObservableCollection<Point>();

            //номер проверки
            byNumberProv = byNumber_;

            // With no values every list gets placeholders, e.g. test 3 with two parameters gets
            // "P3_1" and "P3_2". Given values become the parameters in order and are echoed to the
            // console. In that case no graph placeholders exist until CheckColl or Init runs.
            if (values.Length == 0)
            {
                //случай, когда не указаны параметры, но заполнены списки 
                Init(true);
            }
            else
            {
                //параметры из conf-файла
                foreach (string s in values)
                {
                    CollectionParam.Add(s);
                    Console.WriteLine(s);
                }
            }
        }

        //---------------------
        //CheckColl - Проверка collection на равенство необходимым значениям
        public void CheckColl()
        {
            // A null list trips the debug assertion and is replaced by an empty one, so in release
            // builds the padding below still runs.
            if (CollectionParam == null)
            {
                System.Diagnostics.Debug.Assert(false);
                CollectionParam = new StringCollection();
            }
            // Padding starts at the current count. Example: byNumberProv 3, byCountParam 4 and one
            // existing value add "P3_2", "P3_3" and "P3_4". A list already at or above the count
            // is left as it is.
            InitParam(CollectionParam.Count);

            if (CollectionGraph == null)
            {
                System.Diagnostics.Debug.Assert(false);
                CollectionGraph = new StringCollection();
            }
            InitGraph(CollectionGraph.Count);
            //
            InitCollGraphPoint(byCountGraph);
            //
            return;
        }

        //---------------------
        //InitCollGraphPoint - инициализировать список точек для графика
        public void InitCollGraphPoint(UInt32 u = 0)
        {
            // Only recreates series that are null and never clears existing points.
            if (CollectionPoints == null)
            {
                CollectionPoints = new ObservableCollection<Point>();
            }
            if (CollectionPoints2 == null)
            {
                CollectionPoints2 = new ObservableCollection<Point>();
            }
            if (CollectionPoints3 == null)
            {
                CollectionPoints3 = new ObservableCollection<Point>();
            }
            return;
        }

        //---------------------
        //Init - начальная инициализация внутренних полей класса
        public void InitParam(Int32 iN = 0)
        {
            // Names are numbered from i + 1 to match the 1-based item numbers of report tags.
            // Called with the default 0 on a non-empty list, it appends a full set after the
            // existing entries; Init clears first to avoid that.
            for (Int32 i = iN; i < byCountParam; i++)
            {
                string str = "P" + byNumberProv.ToString() + "_" + (i + 1).ToString();
                CollectionParam.Add(str);
            }
            return;
        }
        public void InitGraph(Int32 iN = 0)
        {
            for (Int32 i = iN; i < byCountGraph; i++)
            {
                string str = "G" + byNumberProv.ToString() + "_" + (i + 1).ToString();
                CollectionGraph.Add(str);
            }
            return;
        }
        /// <summary>
        /// Init(false) keeps existing entries and appends a complete set of placeholders after
        /// them, because InitGraph and InitParam are called with start index 0.
        /// </summary>
        public void Init(bool boClear = true)
        {
            //с удалением данных из Collection
            if (boClear)
            {
                Clear();
            }
            InitGraph();
            InitParam();
            InitCollGraphPoint();
            return;
        }
        //
        //Clear - удаляет данные из Collection
        public void Clear()
        {
            // Each list is null-checked, so Clear also works after a field has been set to null.
            if (CollectionGraph != null) CollectionGraph.Clear();
            if (CollectionParam != null) CollectionParam.Clear();
            if (CollectionPoints != null) CollectionPoints.Clear(); ;
            if (CollectionPoints2 != null) CollectionPoints2.Clear(); ;
            if (CollectionPoints3 != null) CollectionPoints3.Clear();

            return;
        }

        //---------------------
        //AddParam - добавляет параметр 
        //Insert - вставляет значение
        public Int32 AddParam(string stParam)
        {
            // Same recovery as in CheckColl: assert in debug builds, then recreate so the add
            // still succeeds.
            if (CollectionParam == null)
            {
                System.Diagnostics.Debug.Assert(false);
                CollectionParam = new StringCollection();
            }
            // Returns the index from StringCollection.Add, which is the new Count minus one.
            return CollectionParam.Add(stParam);
        }
        public Int32 InsertParam(UInt32 N, string stParam)
        {
            //пока вставки нет
            return AddParam(stParam);
        }

        //---------------------
        //AddGraph - добавляет график
        //Insert - вставляет значение
        //
        public Int32 AddGraph(string stGraph)
        {
            if (CollectionGraph == null)
            {
                System.Diagnostics.Debug.Assert(false);
                CollectionGraph = new StringCollection();
            }
            return CollectionGraph.Add(stGraph);
        }
        public Int32 InsertGraph(UInt32 N, string stGraph)
        {
            //пока вставки нет
            return AddGraph(stGraph);
        }
        //
        //---------------------
        //AddGraphPoint - добавляет точку для графика
        //Insert - вставляет значение
        //
        public Int32 AddGraphPoint(double X, double Y)
        {
            if (CollectionPoints == null)
            {
                CollectionPoints = new ObservableCollection<Point>();
            }
            CollectionPoints.Add(new Point(X, Y));
            // Always returns 1, the number of points added.
            return 1;
        }
        public Int32 InsertGraphPoint(UInt32 N, double X, double Y)
        {
            //пока вставки нет
            return AddGraphPoint(X, Y);
        }
        public Int32 InsertGraphPoint2(UInt32 N, double X, double Y)
        {
            //пока вставки нет
            return AddGraphPoint2(X, Y);
        }
        public Int32 AddGraphPoint2(double X, double Y)
        {
            if (CollectionPoints2 == null)
            {
                CollectionPoints2 = new ObservableCollection<Point>();
            }
            CollectionPoints2.Add(new Point(X, Y));
            return 1;
        }
        public Int32 AddGraphPoint3(double X, double Y)
        {
            if (CollectionPoints3 == null)
            {
                CollectionPoints3 = new ObservableCollection<Point>();
            }
            CollectionPoints3.Add(new Point(X, Y));
            return 1;
        }
        public Int32 InsertGraphPoint3(UInt32 N, double X, double Y)
        {
            //пока вставки нет
            return AddGraphPoint3(X, Y);
        }

        //записывает условия проверки
        public void WriteParametrs_RETOM(XmlTextWriter writer)
        {
            // A null writer produces no output and no error.
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("Parametrs_RETOM");
            // The invariant culture keeps the number and date text the same on every machine,
            // whatever its regional settings, so the attributes read back identically.
            writer.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
            writer.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

            //--условия запуска--
            if (RI_LasrStartProv != null)
            {
                // The marker "good" tells a reader that the five RI_ attributes follow. Otherwise
                // only the marker "null" is written.
                writer.WriteAttributeString("RI_LasrStartProv", "good");
                writer.WriteAttributeString("RI_RetProvVer", RI_LasrStartProv.Ver);
                writer.WriteAttributeString("RI_RetProvDate", RI_LasrStartProv.Date);
                writer.WriteAttributeString("RI_RetProvAdditional", RI_LasrStartProv.Additional);
                writer.WriteAttributeString("RI_RetProvrevision", RI_LasrStartProv.revision);
                writer.WriteAttributeString("RI_RetProvFileNameCoef", RI_LasrStartProv.FileNameCoef);
            }
            else
            {
                writer.WriteAttributeString("RI_LasrStartProv", "null");
            }

            // Closes the single element. The caller owns the writer and the surrounding document.
            writer.WriteEndElement();
        }
    }
}
