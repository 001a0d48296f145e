/*
 * Drives a stepped frequency-response measurement in a WPF dialog and keeps its settings, graph
 * and results in the shared parameter strings. onStart reads the band edges from Param1 and
 * Param2, starts the generator and both ADC inputs, and launches the polling thread Do, which
 * requests readings and repeats the request after 10 s of silence. ReceiveMsg collects one RMS
 * value per channel and turns the pair into attenuation in dB. It plots the value, stores it from
 * Param20 onward and retunes the generator to the next frequency from Param10 onward, until the
 * list or the allowed range runs out. SetParam, GetParam and the XML methods move settings and
 * curves in and out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using common_sp;
using Axis = OxyPlot.Axes.Axis;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

#pragma warning disable 169
// ReSharper disable InconsistentNaming
namespace R64_ANKA_AVPA_PRD
{
/// <summary>
/// Логика взаимодействия для check_34.xaml
/// </summary>
public partial class check_34
{
private bool bo1111;

///  <summary>
///  количество провалов
///  </summary>
private int icountprov;

/// <summary>
/// начальное значение частоты
/// </summary>
private double _dFprm_;

/// <summary>
/// R1
/// </summary>
private double _dR1_;

/// <summary>
/// R2
/// </summary>
private double _dR2_;

/// <summary>
/// начальная частота
/// </summary>
private double _dF1_;

/// <summary>
/// конечная частота
/// </summary>
private double _dF2_;

/// <summary>
/// шаг по частоте
/// </summary>
private double _deltaF_;

/// <summary>
/// величина выходного напряжения генератора
/// </summary>
private double _dU_;

/// <summary>
/// требуемое чуствительность
/// </summary>
private double _dUчувст_;

/// <summary>
/// увч
/// </summary>
private double _dUувч_;

/// <summary>
/// уПЧ
/// </summary>
private double _dUпч_;

/// <summary>
/// выход
/// </summary>
private double _dUвых_;

/// <summary>
/// амплитуда входного сигнала
/// </summary>
private double _dIzm_In_;

/// <summary>
/// амплитуда выходного сигнала
/// </summary>
private double _dIzm_Out_;

/// <summary>
/// затухание
/// </summary>
private double _dIzm_Zatuch_;

/// <summary>
/// текущее значение частоты
/// </summary>
private double _dFtek_;

/// <summary>
/// средняя частота
/// </summary>
private double _dFpolosa_Central;

/// <summary>
/// левая частота
/// </summary>
private double _dFpolosa_Left;

/// <summary>
/// правая частота
/// </summary>
private double _dFpolosa_Right;

/// <summary>
/// разность частот
/// </summary>
private double _dFpolosa_;

/// <summary>
/// амплитуда
/// </summary>
private double Ampl;

/// <summary>
/// предел входного сигнала
/// </summary>
private byte _iPredelU;

/// <summary>
/// наложение графиков
/// </summary>
private bool _cb3Graph;

/// <summary>
/// границы осей графика
/// </summary>
private static double _dXmin;

private static double _dXmax;
private static double _dYmin;
private static double _dYmax;
private bool _cbXmin;
private bool _cbXmax;
private bool _cbYmin;
private bool _cbYmax;

/// <summary>
/// тип прибора
/// </summary>
private byte iCheckPribor;

private byte byCount;

/// <summary>
/// состояние входа 1
/// </summary>
private volatile byte D1;

/// <summary>
/// состояние входа 2
/// </summary>
private volatile byte D2;

///<summary>
///счётчик ответов канала 1
///</summary>
protected byte iCount;

///<summary>
///счётчик ответов канала 2
///</summary>
protected byte iCount1;

protected byte iCountN;

private double Garm1;
private byte bCount;

private double[] arr2;
private double UstepK;
private double UstepM;

private byte D1_b;
/// <summary>
/// Compared with the value read from input D1 during the start-up check in message 190; a match
/// aborts the measurement.
/// </summary>
private byte D1_e;
private byte D2_b;
private byte D2_e;

/// <summary>
/// true - измерение запущено
/// </summary>
private volatile bool boStart_Stop;

/// <summary>
/// передача данных генератора
/// </summary>
private volatile uint ui32_GenSend;

/// <summary>
/// получение данных напряжения
/// </summary>
private volatile uint ui32_MultGet;

/// <summary>
/// переключение между передачей и получением
/// </summary>
private volatile uint ui32_MultSendGet;

/// <summary>
/// разрешено получение данных напряжения
/// </summary>
private volatile bool boReadyRead_Ampl;

/// <summary>
/// разрешена передача данных генератора
/// </summary>
private volatile bool boReadySend_Gen;

/// <summary>
/// Worker thread running Do; a new one is created on every start, and RequestStopThread clears the
/// reference.
/// </summary>
private System.Threading.Thread Thread; //поток циклического опроса

//стоп
private volatile bool boStop;

/// <summary>
/// true -- начать
/// </summary>
private volatile bool _boStart_;

/// <summary>
/// Toggled by each _3dB_Click: true puts the marker 3 dB below the curve's highest point, false
/// puts it 3 dB above its lowest.
/// </summary>
private bool bo3db; //-3 dB

/// <summary>
/// Phase counter read by the reply handlers. It is 0 while idle and 1 after start, becomes 2 once
/// the D1 check in message 190 passes, and rises by one with every repeated request from Do. Pairs
/// completed while it is 0 or 2 are dropped without plotting.
/// </summary>
private int iStep;
/// <summary>
/// Index of the current test frequency: value k takes its frequency from Param(9+k) and stores its
/// attenuation in Param(19+k), so 1 means Param10 and Param20. While it is 0, both ADC handlers
/// ignore replies.
/// </summary>
private int iStep2;

/// <summary>
/// Set once the channel has delivered its second consecutive reply with a positive value. Only when
/// both flags are true does ReceiveMsg(100000, 105) turn the pair into a plotted point; they are
/// then cleared for the next frequency.
/// </summary>
private bool boIzmIn1; //ожидаем результатов измерения по 1 каналу
private bool boIzmIn2; //ожидаем результатов измерения по 2 каналу

/// <summary>
/// первая точка графика
/// </summary>
private bool boFirstPoint;

/// <summary>
/// загрузка параметров
/// </summary>
private bool boLoad;

private double zatFpr;
private double dFmax;
private double dFmin;

/// <summary>
/// Used only as the initial value of dTpause in the mediator constructor.
/// </summary>
private const double iCountPoints = 15; //количество точек

private double dfpolosa = 18000;

/// <summary>
/// Lowest attenuation seen while iStep2 is 0; reset to double.MaxValue on every start so the first
/// such value replaces it.
/// </summary>
private double Pmin = double.MaxValue;

#region //счётчики

private DateTime startTime_GetRMS_Tek = DateTime.Now;
private DateTime startTime_GetRMS = DateTime.Now;

#endregion //счётчики

/// <summary>
/// One-based number of the series that receives new points; onStart sets it back to 1 in both
/// branches of the overlay choice.
/// </summary>
private byte bNumberActiveGraph = 1;

private double Ustep = 0.02;

protected bool boFirst = true;

///<summary>
///диапазоны
///</summary>
protected double[] N = new double[] { 3, 6, 10, 14, 20 };

private int countBase = 65536;
private int countMaxEl_1 = 2097152;
private int countMaxEl_2 = 4194304;

/// <summary>
/// выбранное начальное состояние входов
/// </summary>
private int bSost = 1;

private volatile bool StopAutoVGen = true;

/// <summary>
/// Lower and upper band edges parsed from Param1 and Param2; they stay NaN until parsed, and their
/// midpoint fixes the test frequencies.
/// </summary>
private double dFн = double.NaN;
private double dFв = double.NaN;

private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
/// <summary>
/// Generator frequency limits: a test frequency outside Fmin..Fmax stops the sweep.
/// </summary>
private double Fmin = proc_func_const.Constants.MIN_FREQ_GEN_1;
private double Fmax = proc_func_const.Constants.MAX_FREQ_GEN_1;

private int iCount20 = 48;

/// <summary>
/// Timestamp for the Do watchdog. Reply activity resets it, and more than 10 s without a reset
/// makes Do repeat the data request.
/// </summary>
private DateTime startTime_ = DateTime.Now;

/// <summary>
/// Invariant culture for all XML numbers and booleans, so a file written under one regional setting
/// reads back under another.
/// </summary>
private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

private double dStepF = 1000;

/// <summary>
/// Upper bound on iStep2. After a point is stored, a value above this stops the sweep instead of
/// advancing, so at most eight points are taken even if Param17 holds a number.
/// </summary>
private int iStepMax = 7;

public check_34()
{
// The parameter arrays are allocated before InitializeComponent, so anything that reads them while
// the XAML loads finds allocated arrays.
_Param = new string[300];
_ParamGraph = new string[5];
InitializeComponent();
sbRetomHFConnect = spButton;
}

public check_34(GroupMediator Mediator)
: this()
{
SetMediator(Mediator);
// Instrument type ErPlus makes SetTextForPredel hide and disable both range buttons.
iCheckPribor = (byte)EnumInput.ErPlus;
oxypGraph_AFC.ReesterTypeRecord = (byte)EnumTypeAnalyze.Ant;
iPredelU = 2;
cb3Graph = true;

iCountDiv = 8;

// double.MinValue marks a measured value that does not exist yet; onStart and the stop branch
// reset to the same marker.
dIzm_In = dIzm_Out = dIzm_Zatuch = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
dUчувст = dUвых = dUпч = dUувч = dIzm_Zatuch = dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

// Each assignment below goes through its property setter, so the bound text box is refreshed and,
// for dF1, dF2 and dUout, CheckErrorsParam runs each time. When the constructor ends, dF1 = 0, dF2
// = 120 and deltaF = 1000, while dUout, dFtek, dIzm_In and dIzm_Out hold double.MinValue.
dR1 = 75;

dR2 = 75;

//начальная частота
dF1 = 0;

//конечная частота
dF2 = 120;

//шаг по частоте
deltaF = 1;

//выходное напряжение генератора
dUout = 0.5;

dF1 = 0;

dF2 = 120;

deltaF = 1;

dUout = 1;

dF1 = 210000;
dF2 = 10000;
deltaF = 1000;

dIzm_In = dIzm_Out = dUout = double.MinValue;

dF1 = 0;
dF2 = 120;
deltaF = 1;
dUout = 0;

dXmin = 0;
dXmax = 120;
dYmin = 0;
dYmax = 120;

// dTpause is static, so this sets it for every instance; iCountPoints is 15.
dTpause = iCountPoints;

dF1 = 0;
dF2 = 120;
deltaF = 1;
dFtek = dUout = double.MinValue;

InitializeComponent();
// Puts inputs D1 and D2 into state 1 and records bSost = 1 before the norm is computed.
rb_сост1_Checked(null, null);
// SetNorma derives Param10..Param16 and dR1 from Param1 and Param2, or marks them as not measured
// when those do not parse.
SetNorma();
Set_F(false);

deltaF = 1000;
dIzm_In = dIzm_Out = dFtek = dUout = double.MinValue;

//загрузка графиков
if (oxypGraph_AFC.AssertAxes())
{
// Axis 0 is the dB scale and axis 1 the frequency scale; NaN limits leave both to automatic
// scaling.
SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ЛФ");
Axis g1y = oxypGraph_AFC.mm.Model.Axes[0];
g1y.Title = "дБ";
g1y.Maximum = double.NaN;
g1y.Minimum = double.NaN;
Axis g1x = oxypGraph_AFC.mm.Model.Axes[1];
g1x.Title = "Гц";
g1x.Maximum = double.NaN;
g1x.Minimum = double.NaN;
}
oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
}

#region// запись результатов

private void Set_F(bool bo = true)
{

}

public void SavePicture()
{
// Renders the graph to a PNG in a temporary folder under %temp% and stores it as Base64 in
// ParamGraph1. ParamGraph1 stays empty whenever rendering, reading or encoding fails.
try
{
//временный файл - изображение графика
ParamGraph1 = string.Empty;
string sTemp = Environment.GetEnvironmentVariable("temp") + "\\devlab\\retomhf64\\temp\\";
proc.CheckCreateDirectory(sTemp);
// Up to ten fresh GUID names are tried. The loop ends at the first name that does not exist yet,
// whether or not the bitmap then gets written.
for (int i = 0; i < 10; i++)
{
string filename = Path.ChangeExtension(sTemp + Guid.NewGuid(), "png");
if (!File.Exists(filename))
{
// Fixed size of 735 by 377, so the stored image has the same dimensions every time.
oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 735, 377, null);
if (!File.Exists(filename))
{
break;
}
byte[] data;
string encodata = string.Empty;
try
{
// The whole file is read in one call; a read error returns with ParamGraph1 still empty.
FileStream fstream = new FileStream(filename, FileMode.Open, FileAccess.Read);
data = new byte[fstream.Length];
fstream.Read(data, 0, (int)fstream.Length);
fstream.Close();
}
catch (Exception e)
{
Console.WriteLine("{0}", e.Message);
return;
}
if (data.Length == 0)
{
break;
}
try
{
encodata = Convert.ToBase64String(data, 0, data.Length);

ParamGraph1 = encodata;
break;
}
catch (ArgumentNullException)
{
Console.WriteLine("Binary data array is null.");
return;
}
}
}
}
catch (Exception e)
{
Console.WriteLine(@"Ошибка записи picture в Data %s", e.ToString());
}
}

public override void onOk(object sender, RoutedEventArgs e)
{
// The picture is encoded first, so ParamGraph1 is set before the dialog result is reported and the
// window closes.
SavePicture();

DialogResult = Result = true;
Close();
}

#endregion// запись результатов

#region// свойства

public double dFprm_
{
get { return _dFprm_; }
set
{
_dFprm_ = value;
proc.UpdateDataFrameworkElement(tbFprm);
CheckErrorsParam();
Set_F(false);
}
}

/// <summary>
/// R1
/// </summary>
public double dR1
{
get { return _dR1_; }
set
{
_dR1_ = value;
UpdateDataFrameworkElement(tbR1);
}
}

/// <summary>
/// R2
/// </summary>
public double dR2
{
get { return _dR2_; }
set
{
_dR2_ = value;
UpdateDataFrameworkElement(tbR2);
}
}

/// <summary>
/// начальная частота
/// </summary>
public double dF1
{
get { return _dF1_; }
set
{
_dF1_ = value;
proc.UpdateDataFrameworkElement(tbF1);
CheckErrorsParam();
}
}

/// <summary>
/// конечная частота
/// </summary>
public double dF2
{
get { return _dF2_; }
set
{
_dF2_ = value;

proc.UpdateDataFrameworkElement(tbF2);
CheckErrorsParam();
}
}

/// <summary>
/// шаг по частоте
/// </summary>
public double deltaF
{
get { return _deltaF_; }
set
{
_deltaF_ = value;
// deltaF refreshes tbdeltaU and, unlike dF1 and dF2, runs no CheckErrorsParam.
proc.UpdateDataFrameworkElement(tbdeltaU);
}
}

/// <summary>
/// выходное напряжение генератора
/// </summary>
public double dUout
{
get { return _dU_; }
set
{
_dU_ = value;

proc.UpdateDataFrameworkElement(tbUout);
CheckErrorsParam();
}
}

//требуемое чуствительность
public double dUчувст
{
get { return _dUчувст_; }

set { _dUчувст_ = value; }
}

//увч
public double dUувч
{
get { return _dUувч_; }

set { _dUувч_ = value; }
}

//уПЧ
public double dUпч
{
get { return _dUпч_; }

set { _dUпч_ = value; }
}

//выход
public double dUвых
{
get { return _dUвых_; }

set { _dUвых_ = value; }
}

/// <summary>
/// амплитуда входного сигнала
/// </summary>
public double dIzm_In
{
get { return _dIzm_In_; }
set
{
_dIzm_In_ = value;
proc.UpdateDataFrameworkElement(tbIzm_In);
}
}

/// <summary>
/// амплитуда выходного сигнала
/// </summary>
public double dIzm_Out
{
get { return _dIzm_Out_; }
set
{
_dIzm_Out_ = value;
proc.UpdateDataFrameworkElement(tbIzm_Out);
}
}

/// <summary>
/// затухание
/// </summary>
public double dIzm_Zatuch
{
get { return _dIzm_Zatuch_; }
set
{
_dIzm_Zatuch_ = value;
proc.UpdateDataFrameworkElement(tbIzm_Zatuch);
}
}

/// <summary>
/// текущее значение частоты
/// </summary>
public double dFtek
{
get { return _dFtek_; }
set
{
_dFtek_ = value;
proc.UpdateDataFrameworkElement(tbFtek);
}
}

#region//граничные частоты измеренные

/// <summary>
/// средняя частота
/// </summary>
public double dFpolosa_Central
{
get { return _dFpolosa_Central; }
set { _dFpolosa_Central = value; }
}

/// <summary>
/// левая частота
/// </summary>
public double dFpolosa_Left
{
get { return _dFpolosa_Left; }
set { _dFpolosa_Left = value; }
}

/// <summary>
/// правая частота
/// </summary>
public double dFpolosa_Right
{
get { return _dFpolosa_Right; }
set { _dFpolosa_Right = value; }
}

/// <summary>
/// разность частот
/// </summary>
public double dFpolosa
{
get { return _dFpolosa_; }
set { _dFpolosa_ = value; }
}

#endregion//граничные частоты измеренные

/// <summary>
/// предел входного сигнала
/// </summary>
public byte iPredelU
{
get { return _iPredelU; }
set

{
_iPredelU = value;
onPredelU();
}
}

/// <summary>
/// задержка времени принятия решения
/// </summary>
public static double dTpause { get; set; }

/// <summary>
/// наложение графиков
/// </summary>
public bool cb3Graph
{
get { return _cb3Graph; }
set { _cb3Graph = value; proc.UpdateDataFrameworkElement(cb_Nalogenie); }
}

public double dXmin
{
// The backing field is static, so the axis limits are shared by every open check_34. The setter
// also pushes the value to the graph control once that control has been created.
get { return _dXmin; }
set
{
_dXmin = value;
if (oxypGraph_AFC != null)
{
oxypGraph_AFC.dXmin = value;
}
proc.UpdateDataFrameworkElement(minX);
}
}

public double dXmax
{
get { return _dXmax; }
set
{
_dXmax = value;
if (oxypGraph_AFC != null)
{
oxypGraph_AFC.dXmax = value;
}
proc.UpdateDataFrameworkElement(maxX);
}
}

public double dYmin
{
get { return _dYmin; }
set
{
_dYmin = value;
if (oxypGraph_AFC != null)
{
oxypGraph_AFC.dYmin = value;
}
proc.UpdateDataFrameworkElement(minY);
}
}

public double dYmax
{
get { return _dYmax; }
set
{
_dYmax = value;
if (oxypGraph_AFC != null)
{
oxypGraph_AFC.dYmax = value;
}
proc.UpdateDataFrameworkElement(maxY);
}
}

public bool cbXmin
{
get { return _cbXmin; }
set
{
_cbXmin = value;
proc.UpdateDataFrameworkElement(cb_minX);
}
}

public bool cbXmax
{
get { return _cbXmax; }
set
{
_cbXmax = value;
proc.UpdateDataFrameworkElement(cb_maxX);
}
}

public bool cbYmin
{
get { return _cbYmin; }
set
{
_cbYmin = value;
proc.UpdateDataFrameworkElement(cb_minY);
}
}

public bool cbYmax
{
get { return _cbYmax; }
set
{
_cbYmax = value;
proc.UpdateDataFrameworkElement(cb_maxY);
}
}

#endregion// свойства

#region // события графиков

private void OnPolosa(object sender, EventArgs e)
{

}

/// <summary>
/// определение границ полосы по пересечению графика с линией маркера
/// </summary>
private void OnAnnotation(object sender, EventArgs e)
{
// Nothing is computed until the graph has its axes.
if (!oxypGraph_AFC.AssertAxes())
{
return;
}
try
{
// Starts from series 0 but ends on the first series with points and a non-empty title, or on the
// last series if none qualifies. SetTitleActiveGraph gives a title only to the active series.
var s = (LineSeries)oxypGraph_AFC.GetSeries(0);
foreach (var t in oxypGraph_AFC.mm.Model.Series)
{
s = (LineSeries)t;
if (s.Points.Count > 0 && s.Title != String.Empty)
{
break;
}
}
if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
{
// Points are X = frequency, Y = dB. Each segment of the curve, in order, is intersected with the
// horizontal marker line spanning the current frequency axis.
var pPrev = new ScreenPoint(s.Points[0].X, s.Points[0].Y);
if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
{
double lineY = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y;
var lineBegin = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, lineY);
var lineEnd = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, lineY);
var crossings = new List<ScreenPoint>();
zatuch = double.MinValue;
for (int i = 1; i < s.Points.Count; i++)
{
var pNext = new ScreenPoint(s.Points[i].X, s.Points[i].Y);
ScreenPoint cross;
if (proc.Crossing(pPrev, pNext, lineBegin, lineEnd, out cross))
{
crossings.Add(cross);
}
pPrev = pNext;
}
// With at least two crossings, the first and last give the band edges; one crossing or none counts
// as not measured. Example: crossings at 100000 and 120000 Hz give a width of 20000 and a centre
// of 110000. Param10 becomes 100000 - 208000, raised by CheckFreq to dF1min, and Param16 becomes
// 328000, lowered to dF1max if above it.
if (crossings.Count > 1)
{
double freq = double.NaN;
dFpolosa_Left = crossings[0].X;
CheckFreq(dFpolosa_Left, out freq);
Param12 = freq.ToString();
dFpolosa_Right = crossings[crossings.Count - 1].X;
CheckFreq(dFpolosa_Right, out freq);
Param14 = freq.ToString();
dFpolosa = crossings[crossings.Count - 1].X - crossings[0].X;
dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
CheckFreq(dFpolosa_Central, out freq);
Param13 = freq.ToString();
CheckFreq(dFpolosa_Left - 208000, out freq);
Param10 = freq.ToString();
CheckFreq(dFpolosa_Left - 100000, out freq);
Param11 = freq.ToString();
CheckFreq(dFpolosa_Right + 100000, out freq);
Param15 = freq.ToString();
CheckFreq(dFpolosa_Right + 208000, out freq);
Param16 = freq.ToString();
}
else
{
// NaN, not double.MinValue, marks edges that could not be found.
dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.NaN;
Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
}
}
}
}
catch (Exception)
{
}
}

/// <summary>
/// ограничение частоты допустимым диапазоном
/// </summary>
private bool CheckFreq(double dfreq, out double freq)
{
// Clamps to dF1min..dF1max. The lower bound is applied last, so it wins if the bounds are
// inverted; the method returns true in every case.
freq = dfreq;
if (dfreq > dF1max)
{
freq = dF1max;
}
if (dfreq < dF1min)
{
freq = dF1min;
}
return true;
}

protected double zatuch { get; set; } //состояние затухания

//заземление линии
private void btnOnOff_K(bool boOn = true)
{
// Bit 1 set means on; the byte is sent as message 90, command 39 either way.
byte ibyte = 0;
if (boOn)
{
ibyte = (byte)proc.SetBit(ibyte, 1);
}

SendMsg(90, 39, ibyte); //заземление линии
}

/// <summary>
/// Количество делений
/// </summary>
public static int iCountDiv { get; set; }

/// <summary>
/// запуск АЦП 1 для считывания данных осцилл
/// </summary>
private bool StartOscilADC1()
{
bool boresult = true;

iCountDiv = 8; // кол-во прорисовок

// количество отсчетов на измерение
uint ui32 = (uint)(50000000 / (iCountDiv * proc.CheckZero(dFtek, 1e-06)));
// The sample count is 50,000,000 / (8 × dFtek), clamped to 10232..524288. At 10 Hz, 625000 becomes
// 524288; at 1 kHz, 6250 becomes 10232. Only frequencies from about 12 Hz to 611 Hz fall inside
// the range unclamped.
if (ui32 < 10232)
{
ui32 = 10232;
}
if (ui32 > 524288)
{
ui32 = 524288;
}

// Settings go out in a fixed order: sample count, divisions, range, capture band and single-shot
// mode, and only then the ADC 1 start command.
SendMsg(20, 903, ui32);

//кол-во делений
SendMsg(20, 53, (byte)iCountDiv);

byte ibyte = 1;
SendMsg(20, 15, ibyte); //предел

ibyte = 1;
SendMsg(20, 21, ibyte); //полоса захвата сигнала

SendMsg(20, 60, null); //включить осцилограмму однократно

SendMsg(20, 1, null); //запуск работы АЦП1

return boresult;
}

/// <summary>
/// запрос на считывание данных осцилл
/// </summary>
private void ShotOscilADC1()
{
// The log message is queued on the current thread's dispatcher, so it can go out after the data
// request below.
System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно"); }));
SendMsg(20, 48, (uint)1);
}

/// <summary>
/// остановить работу АЦП 1
/// </summary>
private void StopOscilADC1()
{
SendMsg(20, 2, this);
}

#endregion// события графиков

public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
{
// The base class handles the message first; everything below runs only while boE is set.
base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
if (!boE)
{
return;
}
// The payload type decides how a reading is converted; a null payload gives TypeCode.Empty and
// leaves the placeholder value.
var code1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
switch (message)
{
case 121: //ответ АЦП 1
if (command == 35)
{
// Replies are ignored while no sweep is running, that is while iStep or iStep2 is 0.
if (!boE || iStep2 == 0 || iStep == 0)
{
break;
}
// Placeholder for a payload of any other type; because it is negative, it never sets boIzmIn1.
double dU_ = -101234;
if (oParam1 != null)
{
if (code1 == TypeCode.UInt64)
{
ulong i64 = (ulong)(oParam1);
// A raw UInt64 is divided by the ADC's RMS divisor and square-rooted, and message 121 picks the
// ADC 1 divisor. A Double payload is taken as volts directly.
dU_ = Math.Sqrt(i64 / (message == 121 ?
proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
}
if (code1 == TypeCode.Double)
{
dU_ = (double)(oParam1);
}
}
// The handler runs synchronously on the UI thread because it writes bound properties and graph
// state.
Dispatcher.Invoke(new Action(() =>
{
#region// получен ответ канала 1 dIzm_In

dIzm_In = dU_; //амплитуда пришла

var ReesterData = ((CDrvRetom)drv)._RetomHF64_Parameters_;
if (ReesterData != null && ReesterData.ADC1.ParamADC.bPredel.HasValue)
{
byte _Predel = ReesterData.ADC1.ParamADC.bPredel.Value;
// When auto-ranging picks a new range, the reading is discarded: the range is sent, the thread
// sleeps, the read is requested again and the handler returns without touching the reply counter.
if (CorrectParam.CalcPredelAuto(20, dU_, ref _Predel, 26, drv))
{
//смена предела и перезапуск измерения
startTime_ = DateTime.Now;

SendMsg(20, 15, _Predel);
proc.ThreadSleep(500, 50, true);

SendMsg(20, 56, (uint)48);

SendMsg(20, 45);
return;
}
}
var tbsadc = string.Format("на график Freq = {1} кГц, Uизм {2} В, Uвыд = {3} В, шаг изм. {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iCount, dIzm_Out);
SendMsg(10001, 1, tbsadc);
// Each channel keeps only its second reply after a request. The first reply (iCount 0) only
// increments the counter and asks again; the second resets it and sets boIzmIn1 if the value is
// positive. iCount is also the counter for the input-state check in message 190.
if (iCount > 0)
{
iCount = 0;
boIzmIn1 = dU_ > 0;
}
else
{
iCount++;
SendMsg(20, 45);
}
// A positive reading resets the watchdog, so Do does not repeat the request.
if (dU_ > 0)
{
startTime_ = DateTime.Now;
}
#endregion// получен ответ канала 1 dIzm_In
}));
// Checked after the UI work finishes; a complete pair is then processed by a direct call to this
// method.
if (boIzmIn1 && boIzmIn2)
{
ReceiveMsg(100000, 105);
}
}
break;
case 180: //ответ АЦП 2
if (command == 35)
{
if (!boE || iStep2 == 0 || iStep == 0)
{
break;
}
double dU_ = -101234;
if (oParam1 != null)
{
if (code1 == TypeCode.UInt64)
{
ulong i64 = (ulong)(oParam1);
dU_ = Math.Sqrt(i64 / (message == 121 ?
proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
}
if (code1 == TypeCode.Double)
{
dU_ = (double)(oParam1);
}
}
Dispatcher.Invoke(new Action(() =>
{
#region// получен ответ канала 2 dIzm_Out

dIzm_Out = dU_; //амплитуда пришла

var ReesterData = ((CDrvRetom)drv)._RetomHF64_Parameters_;
if (ReesterData != null && ReesterData.ADC2.ParamADC.bPredel.HasValue)
{
byte _Predel = ReesterData.ADC2.ParamADC.bPredel.Value;
// ADC 2 uses message 80. A range change restarts channel 2 through StartIn2 with the new range
// before reading again.
if (CorrectParam.CalcPredelAuto(80, dIzm_Out, ref _Predel, 3, drv))
{
//смена предела и перезапуск измерения
startTime_ = DateTime.Now;

StartIn2(_Predel, 3, 0, 0, 3, true);
proc.ThreadSleep(500, 50, true);

SendMsg(80, 45);
return;
}
}
var tbsadc = string.Format("на график Freq = {1} кГц, Uвыд = {3}/{5} В, шаг изм. {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iCount1, dIzm_Out);
SendMsg(10001, 1, tbsadc);

// Same two-reply rule as channel 1, using its own counter iCount1.
if (iCount1 > 0)
{
iCount1 = 0;
boIzmIn2 = dU_ > 0;
}
else
{
iCount1++;
SendMsg(80, 45);
}
if (dU_ > 0)
startTime_ = DateTime.Now;
#endregion// получен ответ канала 2 dIzm_Out
}));
if (boIzmIn1 && boIzmIn2)
{
ReceiveMsg(100000, 105);
}
}
break;
case 100000: //данные обоих каналов готовы
// A completed pair is processed only while reading is enabled and both channels hold a fresh
// positive value.
if (command == 105 && boReadyRead_Ampl && boIzmIn1 && boIzmIn2)
{
// The frequency is captured before the UI call, so the point is plotted at the frequency it was
// measured at.
double dF_ = dFtek;
startTime_ = DateTime.Now;
Dispatcher.Invoke(new Action(() =>
{
// Phases 0 and 2 discard the pair and wait for new readings; phase 1 and any higher value go on to
// plot.
switch (iStep)
{
case 0:
boIzmIn1 = boIzmIn2 = false;
return;
case 1:
boIzmIn1 = boIzmIn2 = false;
break;
case 2:
boIzmIn1 = boIzmIn2 = false;
return;
default: break;
}

#region//отображение данных на графике

iCount = iCount1 = 0;
// Attenuation in dB is 20·log10(Out/In) plus 10·log10(R2/(4·R1)), with CheckZero guarding the
// divisors. Example: In = 1 V, Out = 0.5 V and R1 = R2 = 75 give −6.02 − 6.02 = −12.04 dB.
dIzm_Zatuch = 20 * Math.Log10(dIzm_Out / proc.CheckZero(dIzm_In, 1e-06)) + 10 * Math.Log10(proc.CheckZero(dR2 / proc.CheckZero(4 * dR1, 1e-06), 1e-06));
oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, dF_, dIzm_Zatuch);
// The result lands in Param(19+iStep2), so the point at Param10's frequency fills Param20; values
// of iStep2 outside 1..9 are plotted but not stored.
if (iStep2 > 0)
{
switch (iStep2)
{
case 1: Param20 = dIzm_Zatuch.ToString(); break;
case 2: Param21 = dIzm_Zatuch.ToString(); break;
case 3: Param22 = dIzm_Zatuch.ToString(); break;
case 4: Param23 = dIzm_Zatuch.ToString(); break;
case 5: Param24 = dIzm_Zatuch.ToString(); break;
case 6: Param25 = dIzm_Zatuch.ToString(); break;
case 7: Param26 = dIzm_Zatuch.ToString(); break;
case 8: Param27 = dIzm_Zatuch.ToString(); break;
case 9: Param28 = dIzm_Zatuch.ToString(); break;
}
}
else
{
if (Pmin > dIzm_Zatuch)
{
Pmin = dIzm_Zatuch;
}
}
#endregion//отображение данных на графике

// The graph autoscales only when none of the four manual axis limits is enabled; otherwise the
// fixed limits are applied again.
if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
{
oxypGraph_AFC.onAutoScale(null, null);
oxypGraph_AFC.oxypGraph.RefreshPlot(true);
}
else
{
oxypGraph_AFC.Set_AXES_MinMax();
}

string tbsadc = string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3}/{5} В, шаг {4}", dIzm_Zatuch, dFtek / 1000, dIzm_In, dUout, iStep, dIzm_Out);
SendMsg(10001, 1, tbsadc);

#region//выборка частоты
// Moves to the next frequency. The sweep stops when the current frequency has left Fmin..Fmax or
// iStep2 has passed iStepMax.
if (iStep2 == 0)
{
iStep2 = 1;
}
else
{
if ((dFtek > Fmax) || (dFtek < Fmin) || iStep2 > iStepMax)
{
onStart(null, null);
boStop = true;
return;
}
else
{
iStep2++;
}
}
// Param10..Param18 supply the frequencies in order. onStart sets Param17 and Param18 to "не изм.",
// so unless that text parses as a number, the sweep ends after the seventh point when GetFreq
// fails.
if (iStep2 > 0)
{
bool bo = false;
double freq = double.NaN;
switch (iStep2)
{
case 1: bo = GetFreq(Param10, out freq); break;
case 2: bo = GetFreq(Param11, out freq); break;
case 3: bo = GetFreq(Param12, out freq); break;
case 4: bo = GetFreq(Param13, out freq); break;
case 5: bo = GetFreq(Param14, out freq); break;
case 6: bo = GetFreq(Param15, out freq); break;
case 7: bo = GetFreq(Param16, out freq); break;
case 8: bo = GetFreq(Param17, out freq); break;
case 9: bo = GetFreq(Param18, out freq); break;
default: break;
}
if (bo)
{
dFtek = freq;
}
else
{
onStart(null, null);
boStop = true;
return;
}
}
#endregion//выборка частоты

//отмена по запредельным диапазонам
if ((dFtek > Fmax) || (dFtek < Fmin))
{
// onStart toggles, so this call takes its stop branch.
onStart(null, null);
boStop = true;
return;
}

//подать напряжение на новой частоте
Out_U_F1_Out1(dFtek, dUout, 0);

// Sending stays blocked until processing of this pair ends below.
boReadySend_Gen = false;
SendMsg(10001, 1, string.Format("запрос на данных F={0} Гц, {1} ", dFtek, DateTime.Now));

ui32_GenSend++; //передали данные
ui32_MultSendGet++;

boReadyRead_Ampl = true; //разрешение на измерение

// The flags are cleared before both ADCs are asked again, so the next point needs two fresh
// replies per channel.
boIzmIn1 = boIzmIn2 = false;
SendMsg(80, 45);
SendMsg(20, 45);
}));
// These run after the UI call even when it returned early, so sending is re-enabled and the
// watchdog reset even for a discarded pair.
ui32_MultGet++; //получили данные
boReadySend_Gen = true; //разрешение на подачу сигналов
startTime_ = DateTime.Now;
}
break;
case 190: //состояние входов
// Input-state replies are handled only while iStep is below 7. A payload that is not a byte reads
// as 0; bit 1 is D1 and bit 2 is D2.
if (command == 44 && oParam1 != null && iStep < 7)
{
var code = Type.GetTypeCode(oParam1.GetType());
byte b = 0;
if (code == TypeCode.Byte)
{
b = (byte)oParam1;
}

D1 = (byte)proc.GetBit(b, 1);
D2 = (byte)proc.GetBit(b, 2);
if (boStart_Stop)
{
Dispatcher.Invoke(new Action(() =>
{
#region // измерение состояния входов

if (boStart_Stop)
{
inD1.IsChecked = D1 == 1 ? true : false;
}
if (boStart_Stop)
{
inD2.IsChecked = D2 == 1 ? true : false;
}

// During phase 1 the first five state replies are only counted, and the sixth compares D1 with
// D1_e. A match shows a warning, disables reading and sending and stops through onStart; otherwise
// the sweep moves to phase 2.
if (iStep == 1)
{
if (iCount < 5)
{
iCount++;
return;
}

if (D1 == D1_e)
{
MessageBoxEx.Show("Начальное состояние D1 отличается от заданного", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand,
MessageBoxResult.OK, 10000, false);
boReadySend_Gen = false;
boReadyRead_Ampl = false;
onStart(null, null);
return;
}
else
{
iStep = 2;
}
}
#endregion // измерение состояния входов
}));
}
}
break;
default: break;
}
}

public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
{
// Gives a title only to the active series (iNumGraph is 1-based) and blanks all others, which is
// how OnAnnotation and _3dB_Click find it. An empty title defaults to "Z текущий", and -1 is
// returned if that series does not exist.
if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
{
if (stTitle == string.Empty || stTitle == "")
{
stTitle = "Z текущий";
}
if (oxypGraph_AFC.AssertGraphSeries())
{
for (int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++)
{
if (oxypGraph_AFC.AssertGraph(i))
{
((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = ((iNumGraph - 1) == i) ? stTitle : string.Empty;
}
}
}
return 0;
}
return -1;
}
private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
{
// Empties every series and resets the axes without starting a measurement.
startTime_GetRMS = DateTime.Now;
oxypGraph_AFC.ClearPointsAllGraph();
oxypGraph_AFC.oxypGraph.ResetAllAxes();
oxypGraph_AFC.oxypGraph.RefreshPlot(false);
}

private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
{
oxypGraph_AFC.onAutoScale(sender, e);
}

/// <summary>
/// старт / стоп измерения
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void onStart(object sender, RoutedEventArgs e)
{
// The same handler starts and stops: the flag is flipped first, and each recursive onStart(null,
// null) below undoes a failed start by taking the stop branch.
boStart_Stop = !boStart_Stop;
нач_условия1.IsEnabled = tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
btnStartStop.IsChecked = boStart_Stop;
gr_Fb.IsEnabled = gr_Fe.IsEnabled = cbfнес.IsEnabled = !boStart_Stop;
if (boStart_Stop)
{
#region//сброс параметров для нового измерения
SetParamRetom(null);

dFн = dFв = double.NaN;
Pmin = double.MaxValue;

dFpolosa_Right = dFpolosa_Left = dFpolosa_Central = dFpolosa = double.MinValue;
// All four are set from dFpolosa_Central, which holds double.MinValue at this point.
dUчувст = dUвых = dUпч = dUувч = dIzm_Zatuch = dFpolosa_Central;

StopAutoVGen = true;
dUout = proc_func_const.Constants.MAX_U_GEN_1;

iCount1 = iCount = 0;
zatFpr = zatuch = double.MinValue;
SetNorma();
Set_F();

Button ButtonStart = this.___Button___Старт_;
ButtonStart.Content = "Стоп";
// The series number advances and wraps, but both overlay branches set it back to 1 right after.
if (bNumberActiveGraph >= oxypGraph_AFC.mm.Model.Series.Count)
{
bNumberActiveGraph = 1;
}
else
{
bNumberActiveGraph++;
}
// With overlay on, only series 1 and 2 are cleared; otherwise every series is emptied.
if (cb3Graph)
{
bNumberActiveGraph = 1;
oxypGraph_AFC.ClearPointsGraph(1);
oxypGraph_AFC.ClearPointsGraph(2);
SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ЛФ");
}
else
{
bNumberActiveGraph = 1;
oxypGraph_AFC.ClearPointsAllGraph();
SetTitleActiveGraph(1, "ЧХ ЛФ");
}
if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
{
// The axes are pinned to 0..1 and then autoscaled, so limits from the previous run do not remain.
oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
oxypGraph_AFC.mm.Model.Axes[1].Minimum = 0;
oxypGraph_AFC.mm.Model.Axes[1].Maximum = 1;
}
___AutoMashtab__Click(null, null);
oxypGraph_AFC.oxypGraph.RefreshPlot(true);
double dB;
// Both band edges must parse and lie within dF1min..dF1max; otherwise the start is undone.
if (Param1 != null && proc.DoubleTryParse(Param1, out dB, NumberStyles.Number))
{
dFн = dB;
if ((dFн < dF1min) || (dFн > dF1max))
{
onStart(null, null);
return;
}
}
else
{
onStart(null, null);
return;
}
if (Param2 != null && proc.DoubleTryParse(Param2, out dB, NumberStyles.Number))
{
dFв = dB;
if ((dFв < dF1min) || (dFв > dF1max))
{
onStart(null, null);
return;
}
}
else
{
onStart(null, null);
return;
}
// The first frequency is 0.9 × the band centre, the same value SetNorma puts in Param10; 100000
// and 120000 Hz give 99000 Hz.
dFtek = 0.9 * ((dFв + dFн) / 2);
// Clears the results and the two extra frequency entries; Param10..Param16 keep the values
// SetNorma computed.
Param17 = Param18 = Param19 = "не изм.";
Param20 = Param21 = Param22 = Param23 = Param24 = Param25 = Param26 = Param27 = Param28 = Param29 = "не изм.";

dIzm_In = dIzm_Out = dIzm_Zatuch = double.MinValue;
boStop = false;
#endregion//сброс параметров для нового измерения
byCount = 0;
Thread = new System.Threading.Thread(Do);
Thread.Start();

//проверка запуска потока
double dMaxWait = 5; //5 seconds max
DateTime startTime = DateTime.Now;
// Busy-waits up to 5 s for the thread to start. Past that a warning is shown, and the start fails
// below if the thread is still not alive.
while (!Thread.IsAlive)
{
TimeSpan ti = DateTime.Now - startTime;
if (ti.TotalMilliseconds / 1000 > dMaxWait)
{
MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
break;
}
Console.WriteLine(@"CDrvRetom: Ждём запуска thread циклич оссцил...");
}

if (Thread.IsAlive)
{
// _boStart_ stays false while the generator and inputs are set up, so Do only idles until it turns
// true.
_boStart_ = false;

boReadyRead_Ampl = false;
boReadySend_Gen = false;
ui32_GenSend = 0;
ui32_MultGet = 0;
ui32_MultSendGet = 0;

//запуск генератора
StartOut1(dFtek, dUout, 1, 0, 0);
Dispatcher.BeginInvoke(new Action(() =>
{
SendMsg(10001, 1, "ЧХ  СТАРТ ");
}));

//измерения входов
boIzmIn1 = boIzmIn2 = false;
// Both inputs start on range 1 with the ADC flags cleared, so the first replies begin the
// two-reply count.
StartIn1_U(1, 1, 3);
StartIn2(1, 3, 0, 0, 3, true);

startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
ui32_GenSend = 1;
ui32_MultSendGet = 0;
boReadyRead_Ampl = true;

StopAutoVGen = false;

_boStart_ = true;
Dispatcher.BeginInvoke(new Action(() =>
{
SendMsg(10001, 1, "АНКА 34 ЧХ  начинаем ");
}));

// The sweep begins at iStep2 = 1, whose frequency was already set from Param10, and at phase 1,
// which enables the D1 check.
iStep2 = 1;
iStep = 1;
}
else
{
// If the thread did not start, the state is reset and the recursive call switches the dialog back
// to stopped.
iStep2 = iStep = 0;
_boStart_ = false;
boStop = true;
Dispatcher.BeginInvoke(new Action(() =>
{
SendMsg(10001, 1, "АНКА 34 ЧХ  опрос не запустился");
}));
onStart(null, null);
}
}
else
{
Dispatcher.BeginInvoke(new Action(() =>
{
SendMsg(10001, 1, "ЧХ  стоп");
}));
// Stopping clears the measured values, stops the generator and both inputs, and restores the input
// state chosen by bSost.
dFtek = dUout = dIzm_In = dIzm_Out = dIzm_Zatuch = double.MinValue;
Button ButtonStart = this.___Button___Старт_;
ButtonStart.Content = "Старт";
iStep2 = iStep = 0;
boStop = true;
// Once Thread is null, later RequestStopThread calls only set boStop again.
RequestStopThread();
StopOut1();
StopIn1();
StopIn2();
RequestStopThread();
boReadyRead_Ampl = false;
_boStart_ = false;
boStop = true;
RequestStopThread();
//восстановить начальное состояние входов
switch (bSost)
{
case 1: rb_сост1_Checked(null, null); break;
case 2: rb_сост2_Checked(null, null); break;
case 3: rb_сост3_Checked(null, null); break;
default: rb_сост1_Checked(null, null); break;
}
___AutoMashtab__Click(null, null);
}
}
private void onPredelU()
{

}

private void onPredelU(object sender, RoutedEventArgs e)
{
}

private void onRin(object sender, SelectionChangedEventArgs e)
{
}

/// <summary>
/// поток циклического опроса
/// </summary>
public void Do()
{
// Polls until boStop is set. It idles while _boStart_ is false, makes the first read 1.5 s after
// start, and repeats the request whenever 10 s pass without reply activity.
double dtsec = 10; //задержка 10 сек

startTime_ = DateTime.Now;
double dThold = 1.5; //задержка 1.5 сек
boFirstPoint = true;
while (!boStop)
{
if (!_boStart_)
{
proc.ThreadSleep(20, 50, false);
proc.DoEvents(true);
}
else
{
TimeSpan ti = DateTime.Now - startTime_;
// After 10 s without a reset of startTime_, the loop forces a repeat by enabling sending and
// disabling reading.
if (ti.TotalMilliseconds / 1000 > dtsec && !boFirstPoint)
{
boReadySend_Gen = true;
boReadyRead_Ampl = false;
}
// For the first point it waits 1000, then 1.25 × the ADC 1 measuring time (1000 when not reported,
// so 1250), before reading ADC 1 and ADC 2. All of this runs on the UI thread.
if (boFirstPoint && ti.TotalMilliseconds / 1000 > dThold)
{
boFirstPoint = false;
Dispatcher.Invoke(new Action(() =>
{
boIzmIn1 = boIzmIn2 = false;
boReadySend_Gen = false;
proc.ThreadSleep(1000, 50, false);

#region // расчётное время записи АЦП
double _dUrec = 1000;  //1 с по умолчанию
if (drv != null)
{
var RD = ((CDrvRetom)drv)._RetomHF64_Parameters_;
if (RD != null && RD.ADC1.ParamADC.dTimeIzmer.HasValue)
{
_dUrec = (double)RD.ADC1.ParamADC.dTimeIzmer.Value;
}
}
proc.ThreadSleep((int)(_dUrec * 1.25), 50, false);
#endregion // расчётное время записи АЦП

//читаем адц1
SendMsg(20, 45);

//читаем адц2
SendMsg(80, 45);

ui32_MultSendGet++;
boReadyRead_Ampl = true; //разрешение на измерение

ui32_GenSend++;
ui32_MultSendGet++;
boReadyRead_Ampl = true;

startTime_ = DateTime.Now;
}));
boFirstPoint = false;
}
else
if (!boReadySend_Gen)
{
// Waits while sending is blocked, that is while a pair is being processed.
proc.ThreadSleep(40, 50, false);
}

else
{
//повторный запрос данных
if (!boReadyRead_Ampl)
{
// Each repeat raises the phase by one, so a repeat during phase 1 moves it to 2, where pairs are
// dropped until the next repeat. The repeat then re-enables reading, waits the ADC recording time
// and reads ADC 2, then ADC 1.
Dispatcher.Invoke(new Action(() =>
{
if (iStep > 0)
{
iStep++;
}

boReadySend_Gen = false;
SendMsg(10001, 1, string.Format("повторно запрос  данных F={0} Гц, {1} ", dFtek, DateTime.Now));

ui32_GenSend++; //передали данные
ui32_MultSendGet++;

boReadyRead_Ampl = true; //разрешение на измерение

#region // расчётное время записи АЦП
double _dUrec = 1000;  //1 с по умолчанию
if (drv != null)
{
var RD = ((CDrvRetom)drv)._RetomHF64_Parameters_;
if (RD != null && RD.ADC1.ParamADC.dTimeIzmer.HasValue)
{
_dUrec = (double)RD.ADC1.ParamADC.dTimeIzmer.Value;
}
}
proc.ThreadSleep((int)(_dUrec * 1.25), 50, false);
#endregion // расчётное время записи АЦП

//читаем адц2
SendMsg(80, 45);

//читаем адц1
SendMsg(20, 45);

startTime_ = DateTime.Now;
}));
}
}

}
}
}
private bool GetFreq(string param, out double freq)
{
// Returns true only for text that parses to a non-NaN number, and freq is NaN whenever false is
// returned. Text such as "не изм." that does not parse therefore ends the sweep.
double value;
if (param != null && proc.DoubleTryParse(param, out value, NumberStyles.Number))
{
if (!double.IsNaN(value))
{
freq = value;
return true;
}
else
{
freq = double.NaN;
return false;
}
}
else
{
freq = double.NaN;
return false;
}
}

protected void RequestStopThread() //полная остановка потока
{
// boStop is set first so Do can leave its loop within the 100 ms Join; the thread is aborted after
// that either way and the reference dropped.
boStop = true;
if (Thread != null)
{
Thread.Join(100);
Thread.Abort();
}
Thread = null;
}

///<summary>
///запрос на полную остановку потока
///</summary>
public override void RequestStopAllThread()
{
RequestStopThread();
}

private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
{
oxypGraph_AFC.Set_AXES_MinMax();
}

private void ___Button___Report_Click(object sender, RoutedEventArgs e)
{

}

#region// загрузка файла
private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
{
// The default folder is the Personal folder plus MainDir with doubled backslashes collapsed. A
// path returned by proc.GetReesterData replaces the folder and file name when present.
string temppath = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir);
temppath = temppath.Replace(@"\\", @"\");
string filename = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
var reesterravit = (string)proc.GetReesterData((byte)EnumReesterPribor.Retom_HF64, string.Empty);
if (!String.IsNullOrEmpty(reesterravit))
{
var filed = proc.GetFileName(reesterravit);
if (!String.IsNullOrEmpty(filed))
{
filename = filed;
}
var pathname = proc.GetDirectoryName(reesterravit);
if (!String.IsNullOrEmpty(pathname))
{
temppath = pathname;
}
}
OpenFileDialog ofd = new OpenFileDialog()
{
DefaultExt = Properties.Resources.strFilter_Ext_Graph,
Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
FileName = filename,
InitialDirectory = temppath
};

if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
{
if (ofd.FileName != "")
{
// The chosen path is stored for next time before loading.
proc.SetReesterData((byte)EnumReesterPribor.Retom_HF64, ofd.FileName, "");
LoadXmlFileGraph(ofd.FileName);
// boLoad is true only while onSetIzmeritel applies the loaded range and instrument to the range
// buttons.
boLoad = true;
onSetIzmeritel();
boLoad = false;
// The axes are reset only when no manual limit was loaded.
if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
{
oxypGraph_AFC.oxypGraph.ResetAllAxes();
}
oxypGraph_AFC.oxypGraph.RefreshPlot(true);
}
}
}
#endregion// загрузка файла

private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
{

string temppath = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir);
temppath = temppath.Replace(@"\\", @"\");
var reesterravit = (string)proc.GetReesterData((byte)EnumReesterPribor.Retom_HF64, string.Empty);
if (!String.IsNullOrEmpty(reesterravit))
{
var pathname = proc.GetDirectoryName(reesterravit);
if (!String.IsNullOrEmpty(pathname))
{
temppath = pathname;
}
}

// The folder is created if missing before the dialog opens.
proc.CheckCreateDirectory(temppath);

DateTime t = DateTime.Now;
var year = t.Year;
var month = t.Month;
var day = t.Day;
// The default name carries day, month and year without zero padding.
SaveFileDialog sfd = new SaveFileDialog()
{
DefaultExt = Properties.Resources.strFilter_Ext_Graph,
Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Graph,
InitialDirectory = temppath
};

if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK || sfd.FileName == "")
{
return;
}

//запись данных установок и графика

proc.SetReesterData((byte)EnumReesterPribor.Retom_HF64, sfd.FileName, "");
SaveXmlFileGraph(sfd.FileName);
}

#region//XML записи этапов

/// <summary>
/// запись в файл установок графика
/// </summary>
/// <param name="xmlfile">Файл для записи</param>
/// <returns>да - запись в файл завершена удачно</returns>
public override bool SaveXmlFileGraph(string xmlfile)
{
if (string.IsNullOrEmpty(xmlfile))
{
return false;
}
bool retSave = true;
try
{
// The root RETOM-HF64 holds Info (time and assembly version, checked on load) and the base
// parameters. It also holds Parametrs, with the axis windows, instrument, generator, range and
// graph block, all written in the invariant culture.
XmlTextWriter xmlW = new XmlTextWriter(xmlfile, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented };


xmlW.WriteStartDocument();
xmlW.WriteStartElement("RETOM-HF64");

xmlW.WriteStartElement("Info");
xmlW.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
xmlW.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
xmlW.WriteEndElement();

base.WriteParametrs_RETOM(xmlW);
xmlW.WriteStartElement("Parametrs");
xmlW.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
xmlW.WriteStartElement("Window_Graph_MinX");
xmlW.WriteAttributeString("Value", dXmin.ToString(Ci));
xmlW.WriteAttributeString("Used", cbXmin.ToString(Ci));
xmlW.WriteEndElement();
xmlW.WriteStartElement("Window_Graph_MinY");
xmlW.WriteAttributeString("Value", dYmin.ToString(Ci));
xmlW.WriteAttributeString("Used", cbYmin.ToString(Ci));
xmlW.WriteEndElement();
xmlW.WriteStartElement("Window_Graph_MaxX");
xmlW.WriteAttributeString("Value", dXmax.ToString(Ci));
xmlW.WriteAttributeString("Used", cbXmax.ToString(Ci));
xmlW.WriteEndElement();
xmlW.WriteStartElement("Window_Graph_MaxY");
xmlW.WriteAttributeString("Value", dYmax.ToString(Ci));
xmlW.WriteAttributeString("Used", cbYmax.ToString(Ci));
xmlW.WriteEndElement();

xmlW.WriteComment("Пара приборов");
xmlW.WriteStartElement("Pribors");
xmlW.WriteAttributeString("In", iCheckPribor.ToString(Ci));
xmlW.WriteEndElement();

xmlW.WriteComment("Данные генератора");
xmlW.WriteStartElement("Generator");
xmlW.WriteAttributeString("F1", dF1.ToString(Ci));
xmlW.WriteAttributeString("F2", dF2.ToString(Ci));
xmlW.WriteAttributeString("Fstep", deltaF.ToString(Ci));
xmlW.WriteAttributeString("U", dUout.ToString(Ci));
xmlW.WriteEndElement();

xmlW.WriteComment("Данные измерителя");
xmlW.WriteStartElement("Izmeritel");
xmlW.WriteAttributeString("Predel", iPredelU.ToString(Ci));
xmlW.WriteEndElement();

xmlW.WriteComment("Данные графиков");
xmlW.WriteStartElement("Data_Graph_");
// The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
oxypGraph_AFC.SaveXmlFileGraph(xmlW);
xmlW.WriteEndElement();

xmlW.WriteEndElement();
xmlW.WriteEndDocument();
xmlW.Flush();
xmlW.Close();
}
//перехват ошибки
catch (Exception ee)
{
// On any failure the error is logged and shown, and false is returned.
Console.WriteLine("запись графика АЧХ  " + ee);
retSave = false;
MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ee, "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
}
return retSave;
}

/// <summary>
/// загрузка файла установок графика
/// </summary>
/// <param name="xmlfile"></param>
/// <returns></returns>
public override bool LoadXmlFileGraph(string xmlfile)
{
//отсутсвует файл
if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
{
return false;
}

bool retload = true;

try
{
double dt;
int iValue;
bool bx = false;
// DTD processing is prohibited. The file is read element by element, and each known element sets
// the matching property, so setters refresh the UI and run their checks.
XmlTextReader text = new XmlTextReader(xmlfile) { DtdProcessing = DtdProcessing.Prohibit };
while (!text.EOF)
{
text.Read();

#region//обработка данных
if (text.NodeType == XmlNodeType.Element)
{
string elementname = text.Name;
switch (elementname)
{
case "Info":
string elementver = text.GetAttribute("SoftwareVersion");
// A version mismatch asks before continuing; answering No closes the reader and returns false, and
// nothing after Info is applied.
if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != elementver)
{
if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
{
text.Close();
return false;
}
}
break;
case "Parametrs":
bx = false;
bool.TryParse(text.GetAttribute("Type_Graph"), out bx);
bx = false;
if (bool.TryParse(text.GetAttribute("Graph_Nalogenie"), out bx))
{
cb3Graph = bx;
}
break;
case "Window_Graph_MinX":
if (double.TryParse(text.GetAttribute("Value"), NumberStyles.Number, Ci, out dt))
{
dXmin = dt;
}
bx = false;
if (bool.TryParse(text.GetAttribute("Used"), out bx))
{
cbXmin = bx;
}
break;
case "Window_Graph_MinY":
if (double.TryParse(text.GetAttribute("Value"), NumberStyles.Number, Ci, out dt))
{
dYmin = dt;
}
bx = false;
if (bool.TryParse(text.GetAttribute("Used"), out bx))
{
cbYmin = bx;
}
break;
case "Window_Graph_MaxX":
if (double.TryParse(text.GetAttribute("Value"), NumberStyles.Number, Ci, out dt))
{
dXmax = dt;
}
bx = false;
if (bool.TryParse(text.GetAttribute("Used"), out bx))
{
cbXmax = bx;
}
break;
case "Window_Graph_MaxY":
if (double.TryParse(text.GetAttribute("Value"), NumberStyles.Number, Ci, out dt))
{
dYmax = dt;
}
bx = false;
if (bool.TryParse(text.GetAttribute("Used"), out bx))
{
cbYmax = bx;
}
break;
case "Generator":
if (double.TryParse(text.GetAttribute("F1"), NumberStyles.Number, Ci, out dt))
{
dF1 = dt;
}
if (double.TryParse(text.GetAttribute("F2"), NumberStyles.Number, Ci, out dt))
{
dF2 = dt;
}
if (double.TryParse(text.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dt))
{
deltaF = dt;
}
if (double.TryParse(text.GetAttribute("U"), NumberStyles.Number, Ci, out dt))
{
dUout = dt;
}
break;
case "Izmeritel":
if (int.TryParse(text.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iValue))
{
// The range is cast to byte, so 300 would become 44.
iPredelU = (byte)iValue;
}
break;
case "Pribors":
if (int.TryParse(text.GetAttribute("In"), NumberStyles.Integer, Ci, out iValue))
{
iCheckPribor = (byte)iValue;
}
break;
case "Data_Graph_":
int countGraph = 0;
if (int.TryParse(text.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iValue))
{
countGraph = iValue;
}
// A graph block with a missing or non-positive count holds the graph control's own copy, which the
// control reads after this loop: it is skipped. Otherwise the reader moves on to the next element or end tag.
if (countGraph < 1)
{
text.Skip();
break;
}
//пропуск до следующего элемента графика
while (text.Read())
{
if (text.NodeType == XmlNodeType.EndElement || text.NodeType == XmlNodeType.Element)
{
break;
}
}
break;
default:
break;
}
}
#endregion//обработка данных
}

text.Close();
// After the settings pass, the graph control reads the same file for its curves, and its result
// becomes the return value.
retload = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
}
//перехват ошибки
catch (Exception e)
{
Console.WriteLine("загрузка графика АЧХ  " + e);
retload = false;
MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + e, "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
}
return retload;
}
#endregion//XML записи этапов

#region//Измеритель

/// <summary>
/// задание текста в радиокнопках предела
/// </summary>
private void SetTextForPredel(int iPredel, int iPribor)
{
// Labels and enables the two range buttons for each instrument type; generator and ErPlus hide
// them, and other values leave them unchanged.
switch ((byte)iPribor)
{
case (byte)EnumInput.Ret_HF64:
LoPredel.IsEnabled = HiPredel.IsEnabled = true;
HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
LoPredel.Content = "  3 В  ";
HiPredel.Content = " 300 В ";
break;
case (byte)EnumInput.maxAmpl:
LoPredel.IsEnabled = HiPredel.IsEnabled = true;
LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
LoPredel.Content = " 100 мА ";
HiPredel.Content = "  1 А   ";
break;
case (byte)EnumInput.generator:
LoPredel.IsEnabled = HiPredel.IsEnabled = false;
LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
LoPredel.Content = " 100 мА ";
HiPredel.Content = "  1 А   ";
break;
case (byte)EnumInput.mnog:
LoPredel.IsEnabled = HiPredel.IsEnabled = true;
HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
LoPredel.Content = "  1 В  ";
HiPredel.Content = " 100 В ";
break;
case (byte)EnumInput.ErPlus:
LoPredel.IsEnabled = HiPredel.IsEnabled = false;
LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
LoPredel.Content = "  1 В  ";
HiPredel.Content = " 100 В ";
break;
default: break;
}
}

private void onIzmeritel(object sender, RoutedEventArgs e)
{
SetTextForPredel(iPredelU, iCheckPribor);
}

/// <summary>
/// применение пределов при загрузке графика
/// </summary>
private void onSetIzmeritel()
{
SetTextForPredel(iPredelU, iCheckPribor);
}
#endregion//Измеритель

#region//Генератор

private void onGenerator(object sender, RoutedEventArgs e)
{
}
#endregion//Генератор

private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
{
// Size 0 × 0 is passed here, unlike the 735 × 377 of SavePicture; the containing folder is opened
// after saving.
string filename = proc.GetFilename((byte)EnumReesterPribor.Retom_HF64_Picture, ".png files|*.png", "png", true);
if (filename != null)
{
oxypGraph_AFC.oxypGraph.SaveBitmap(filename, 0, 0, null);
proc.OpenContainingFolder(filename);
}
}

private void oxypGraph_AFC_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
{

}
private void onViewTable(object sender, RoutedEventArgs e)
{
MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
}
private void onPrintGraph(object sender, RoutedEventArgs e)
{
}

/// <summary>
/// установка линии маркера на 3 дБ от максимума или минимума графика
/// </summary>
private void _3dB_Click(double M)
{
// Each call flips between marking 3 dB below the maximum and 3 dB above the minimum, then
// recomputes the band edges from the new line through OnAnnotation.
bo3db = !bo3db;
if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
{
try
{
var b = 0.0;
var e1 = 0.0;
var s = (LineSeries)oxypGraph_AFC.GetSeries(0);
foreach (var t in oxypGraph_AFC.mm.Model.Series)
{
s = (LineSeries)t;
if (s.Points.Count > 0 && s.Title != String.Empty)
{
break;
}
}
if (s.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
{
// b ends as the highest Y and e1 as the lowest. A curve peaking at −2 dB with a floor of −30 dB
// puts the line at −5 dB when bo3db is true, or at −27 dB when it is false.
e1 = b = s.Points[0].Y;
for (int i = 1; i < s.Points.Count; i++)
{
if (s.Points[i].Y >= b)
{
b = s.Points[i].Y;
}
if (s.Points[i].Y <= e1)
{
e1 = s.Points[i].Y;
}
}
double lineY = 0.0;
lineY = bo3db ? (b - 3) : (e1 + 3);
((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = lineY;
// The label shows the level with two decimals and the Y axis title as its unit.
oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString(
String.Format("0.00 {0}", oxypGraph_AFC.mm.Model.Axes[0].Title));
OnAnnotation(null, null);
oxypGraph_AFC.oxypGraph.RefreshPlot(false);
}
}
catch (Exception)
{
}
}
}

private short Checkfнес(short fнес_)
{
// Any value other than 88 is normalised to 108.
return fнес_ == 88 ? (short)88 : (short)108;
}

#region // SetParam GetParam
public override void SetParam(ANKA_AVPA_PRD_Param_and_Result Data_)
{
base.SetParam(Data_);
short fn, fv;
// Param5 holds the carrier choice, and unparsable text gives 108. The combo box and _fнес are then
// kept consistent: index 0 for 88, index 1 for 108.
if (!short.TryParse(Param5, NumberStyles.Integer, CultureInfo.InvariantCulture, out fn))
{
fv = 108;
}
else
{
fv = fn;
}
_fнес = fv;
_fнес = Checkfнес(_fнес);
cbfнес.SelectedIndex = (_fнес == 88) ? 0 : 1;
fнес_SelectionChanged(null, null);
// The band edges are copied from Fн and Fв into Param1 and Param2, where SetNorma and onStart read
// them.
Param1 = Fн.ToString();
Param2 = Fв.ToString();
double R1;
// SetNorma below assigns dR1 in every path, so the final dR1 comes from the band centre, or is 75
// when the band is missing.
if (Param3 != null && proc.DoubleTryParse(Param3, out R1, NumberStyles.Number))
{
dR1 = R1;
}
//--------------------норма--------------------------
SetNorma();
Set_F(false);
//graph
bNumberActiveGraph = 1;
oxypGraph_AFC.ClearPointsAllGraph();
SetTitleActiveGraph(bNumberActiveGraph, "ЧХ ЛФ");

// Stored curves of the first entry whose byNumberProv equals NumProverka go back into series 1 and
// 2.
if (Data != null)
{
var d = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
if (d != null && d.CollectionPoints != null)
{
foreach (var p in d.CollectionPoints)
{
oxypGraph_AFC.AddPointToGraph(1, p.X, p.Y);
}
}
if (d != null && d.CollectionPoints2 != null)
{
foreach (var p in d.CollectionPoints2)
{
oxypGraph_AFC.AddPointToGraph(2, p.X, p.Y);
}
}
}
if (oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1)
{
// NaN limits return both axes to automatic scaling before the reset.
oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
}
if (oxypGraph_AFC.oxypGraph.ActualModel != null)
{
oxypGraph_AFC.oxypGraph.ResetAllAxes();
}
oxypGraph_AFC.oxypGraph.RefreshPlot(true);

}

private int SetNorma()
{
#region//задание нормы
// Returns 0 after deriving the norm, or -1 through SetNANFreq if either edge is missing or
// unparsable.
double dB;
if (Param1 != null && proc.DoubleTryParse(Param1, out dB, NumberStyles.Number))
{
dFн = dB;
}
else
{
return SetNANFreq();
}
if (Param2 != null && proc.DoubleTryParse(Param2, out dB, NumberStyles.Number))
{
dFв = dB;
}
else
{
return SetNANFreq();
}

// Test frequencies are placed around the band centre d4. Fн = 100000 and Fв = 120000 give d4 =
// 110000 and Param10..Param16 = 99000, 108000, 109000, 110000, 111000, 112000, 121000.
double d4 = (dFн + dFв) / 2;
Param10 = (d4 * 0.9).ToString();
Param11 = (d4 - 2 * 1E3).ToString();
Param12 = (d4 - 1E3).ToString();
Param13 = (d4).ToString();
Param14 = (d4 + 1E3).ToString();
Param15 = (d4 + 1000 * 2).ToString();
Param16 = (d4 * 1.1).ToString();

#endregion//задание нормы
// R1 follows the band centre: 94 below 60 kHz, 66 below 120 kHz, 38 below 300 kHz, 13 below 400
// kHz and 16 above; a centre of 110000 gives 66.
if (d4 < 60E3)
{
dR1 = 94;
}
else if (d4 < 120E3)
{
dR1 = 66;
}
else if (d4 < 300E3)
{
dR1 = 38;
}
else if (d4 < 400E3)
{
dR1 = 13;
}
else
{
dR1 = 16;

}
return 0;
}
/// <summary>
/// не определены или по умолчанию
/// </summary>
/// <returns></returns>
private int SetNANFreq()
{
// Falls back to R1 = 75 and marks all seven test frequencies as not measured.
dR1 = 75;
Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
return -1;
}
public override ANKA_AVPA_PRD_Param_and_Result GetParam()
{
// Before the base class collects the parameters, R1, the carrier (normalised to 88 or 108) and the
// points of series 0 and 1 are copied into Param3, Param5, ParamPoints and ParamPoints2.
Param3 = dR1.ToString();
_fнес = Checkfнес(_fнес);
Param5 = _fнес.ToString();
if (ParamPoints != null)
{
ParamPoints.Clear();
}
else
{
ParamPoints = new ObservableCollection<Point>();
}
if (oxypGraph_AFC!=null && oxypGraph_AFC.AssertGraph(0))
{
try
{
// Any exception while reading the series is swallowed, which leaves the point collections empty or
// partly filled.
var s = (LineSeries)oxypGraph_AFC.GetSeries(0);
if (s.Points.Count > 0)
if (oxypGraph_AFC.AssertAxes())
{
ParamPoints = new ObservableCollection<Point>();
foreach (DataPoint p in s.Points)
{
ParamPoints.Add(new Point(p.X, p.Y));
}
}
s = (LineSeries)oxypGraph_AFC.GetSeries(1);
if (ParamPoints2 != null)
{
ParamPoints2.Clear();
}
else
{
ParamPoints2 = new ObservableCollection<Point>();
}
if (s.Points.Count > 0)
if (oxypGraph_AFC.AssertAxes())
{
ParamPoints2 = new ObservableCollection<Point>();
foreach (DataPoint p in s.Points)
{
ParamPoints2.Add(new Point(p.X, p.Y));
}
}
}
catch (Exception)
{

}
}
return base.GetParam();
}
#endregion // SetParam GetParam

 #region//состояние D1, D2

public bool boD1 { get; set; }

public bool boD2 { get; set; }

private void rb_сост1_Checked(object sender, RoutedEventArgs e)
{
// States 1 and 2 both check D1 and D2, while state 3 checks only D2. Before the controls exist,
// the choice goes to boD1 and boD2 instead; bSost lets the stop branch of onStart restore the same
// state.
bSost = 1; //исходное состояние входов

if (inD1 != null)
{
inD1.IsChecked = true;
}
else
{
boD1 = true;
}
if (inD2 != null)
{
inD2.IsChecked = true;
}
else
{
boD2 = true;
}
}

private void rb_сост2_Checked(object sender, RoutedEventArgs e)
{
bSost = 2;

if (inD1 != null)
{
inD1.IsChecked = true;
}
else
{
boD1 = true;
}
if (inD2 != null)
{
inD2.IsChecked = true;
}
else
{
boD2 = true;
}
}

private void rb_сост3_Checked(object sender, RoutedEventArgs e)
{
bSost = 3;
if (inD1 != null)
{
inD1.IsChecked = false;
}
else
{
boD1 = false;
}
if (inD2 != null)
{
inD2.IsChecked = true;
}
else
{
boD2 = true;
}
}

#endregion//состояние D1, D2

public short fнес { get; set; }

public short _fнес { get; set; }

private void fнес_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
{
// Index 0 means 88 and anything else 108, matching Checkfнес.
_fнес = (short)(cbfнес != null && cbfнес.SelectedIndex == 0 ? 88 : 108);
}
}
}
