using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DrvRetHF64;
using OxyPlot;

namespace common_sp
{
    /// <summary>
    /// Окно проверки
    /// </summary>
    public partial class WinProv : WindowPribor
    {
        #region Параметры класса

        /// <summary>
        /// Частоты для комманды
        /// </summary>
        public int[] CommandFreq;

        /// <summary>
        /// Кол-во комманд
        /// </summary>
        public int CountCommands = 16;

        /// <summary>
        /// Тип проверки
        /// </summary>
        public uint uiTypeProv = 0;

        /// <summary>
        /// Код проверки (для протокола)
        /// </summary>
		public uint NumProverka = 0;
        /// <summary>
        /// This field is public and defaults to true. Nothing in this class reads it.
        /// </summary>
        public bool boE = true;
        #endregion 

        #region Конструкторы


        /// <summary>
        /// Конструктор класса
        /// </summary>
        public WinProv()
        {
        }

        #endregion

        #region Методы класса

        
        /// <summary>
        /// Метод установки паргаметров прибора в кнркретную её реализацию
        /// </summary>
        public virtual void SetParamRetom(object drv1 = null)
        {

        }

        /// <summary>
        /// Метод для выставленя параметров в форме
        /// </summary>
        public virtual void SetParam()
        {
        }

        #endregion

        #region Обработчики событий


        /// <summary>
        /// Обработчик события Назад
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void onBack(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик события Далее
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void onNext(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик события Сохранить
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void onSave(object sender, RoutedEventArgs e)
        {
        

        }

        /// <summary>
        /// This is an empty virtual hook, so calling it on the base window does nothing. Each check
        /// overrides it to produce its own picture.
        /// </summary>
        public virtual void SavePicture()
        {


        }

        #endregion






    }  
}
