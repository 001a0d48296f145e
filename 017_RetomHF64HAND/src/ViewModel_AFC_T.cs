/*
 * Holds the band-search values that the chart window reads and turns each change into an event.
 * Setting dddd raises PolosasChanged, which AFC_T copies into its band width. Setting dresh,
 * dPorog or iCount raises AnnotationChanged, which makes AFC_T recompute the band from the marker
 * line.
 */
using OxyPlot;
using System;
using System.Collections.Generic;

namespace RetomHF64_HAND
{
    /// <summary>
    /// The band-search values of the chart model (its constructor and Model are in ViewModel_AFC_T.Chart.cs); their
    /// setters raise PolosasChanged and AnnotationChanged.
    /// </summary>
    public partial class ViewModel_AFC_T
    {
        #region Properties

        public List<string> Polosas { get; set; }
        #endregion
        #region поиск полос
        private double _dddd;
        private double _dresh;
        private int _iCount;
        private double _dPorog;
        public double dddd
        {
            get { return _dddd; }
            set { _dddd = value; lEventPolosa(); }
        }
        public double dresh
        {
            get { return _dresh; }
            set { _dresh = value; lEventAnnotation(); }
        }
        public double dPorog
        {
            get { return _dPorog; }
            set { _dPorog = value; lEventAnnotation(); }
        }

        public int iCount
        {
            get { return _iCount; }
            set { _iCount = value; lEventAnnotation(); }
        }
        void lEventPolosa()
        {
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call is not invoked through a null reference. The handlers in
            // AFC_T ignore the null EventArgs.
            var handler = this.PolosasChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        void lEventAnnotation()
        {
            var handler = this.AnnotationChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        #endregion
    }
}
