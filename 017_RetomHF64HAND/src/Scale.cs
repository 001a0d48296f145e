namespace RetomHF64_HAND
{
    /// <summary>
    /// Plain holder of a gauge dial's angular range and value range. No setter checks its input, so
    /// an inverted or zero-width range is stored as given.
    /// </summary>
    public class Scale
    {
        protected double startAngle;
        /// <summary>
        /// Backs EndAngle; the field name is used only inside this class.
        /// </summary>
        protected double endhAngle;

        protected double startValue;
        protected double endValue;

        /// <summary>
        /// Stored as given; nothing here keeps it between StartValue and EndValue.
        /// </summary>
        protected double defaultValue;

        #region Properties

        public double DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        /// <summary>
        /// Начальный угол шкалы (должен быть отрицательный)
        /// </summary>
        public double StartAngle
        {
            get { return startAngle; }
            set { startAngle = value; }
        }
        /// <summary>
        /// Конечный угол шкалы (должен быть положительный)
        /// </summary>
        public double EndAngle
        {
            get { return endhAngle; }
            set { endhAngle = value; }
        }

        /// <summary>
        /// Начальное значение шкалы (в единицах измерения)
        /// </summary>
        public double StartValue
        {
            get { return startValue; }
            set { startValue = value; }
        }
        /// <summary>
        /// Конечное значение шкалы (в единицах измерения)
        /// </summary>
        public double EndValue
        {
            get { return endValue; }
            set { endValue = value; }
        }
        #endregion

        #region Methods

        #endregion

        #region Constructor
        /// <summary>
        /// Every field starts at zero, so angles and values must be set before use.
        /// </summary>
        public Scale()
        {

        }
        #endregion
    }
}
