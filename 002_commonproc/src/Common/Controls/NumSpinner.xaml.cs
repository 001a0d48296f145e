/*
 * Steps an integer Value through an ordered list of allowed values, Times, and shows it as a
 * formatted time. Increment and Decrement look up the current Value in Times, move to the
 * neighbouring entry and raise the tunnelling TimeChanged routed event. Each CLR setter and the
 * Loaded handler rebuild the Time field from Value and raise PropertyChanged for FormattedTime,
 * which formats Time with StringFormat.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Common.Controls
{
    public partial class NumSpinner : INotifyPropertyChanged
    {
        /// <summary>
        /// The registered change callback has an empty body, so Time and FormattedTime are rebuilt
        /// only from the CLR setters or on Loaded.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumSpinner),
            new PropertyMetadata(0, ValueChanged));

        /// <summary>
        /// The default shows whole seconds, then milliseconds padded to three digits; argument 0 is
        /// Time.Seconds and argument 1 the millisecond part.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string),
            typeof(NumSpinner), new PropertyMetadata("{0:#0}:{1:000}", StringFormatChanged));

        /// <summary>
        /// With Tunnel routing, the event raised from this control travels from the root of the
        /// element tree down to it.
        /// </summary>
        public static readonly RoutedEvent TimeChangedEvent =
            EventManager.RegisterRoutedEvent("TimeChanged", RoutingStrategy.Tunnel,
            typeof(RoutedEventHandler), typeof(NumSpinner));


        /// <summary>
        /// Ascending steps that Increment and Decrement walk through; a Value that is not in the
        /// list cannot be stepped.
        /// </summary>
        public static readonly DependencyProperty TimesProperty =
            DependencyProperty.Register("Times", typeof(Collection<int>), typeof(NumSpinner),
                                        new PropertyMetadata(
                                            new Collection<int>
                                                {
                                                  0, 200,400,600,800,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000,30000,40000,50000
                                                },TimesChanged
                                            ));

        /// <summary>
        /// This is a public field, not a property, so assigning it raises no notification;
        /// FormattedTime reads it.
        /// </summary>
        public TimeSpan Time;

        public NumSpinner()
        {
            InitializeComponent();
            Loaded += NumSpinner_Loaded;
        }

        /// <summary>
        /// Rebuilds Time from Value. Example: Value 2000 gives 2,000,000 ticks, which is 200 ms, so
        /// Seconds is 0 and Milliseconds is 200.
        /// </summary>
        void NumSpinner_Loaded(object sender, RoutedEventArgs e)
        {
            Time = TimeSpan.FromTicks(0);
            Time = Time.Add(TimeSpan.FromTicks(Value * 1000));
            NotifyPropertyChanged("FormattedTime");
        }

        public String FormattedTime
        {
            get
            {
                // The fraction of a millisecond left over after truncation is added to the whole
                // milliseconds, so sub-millisecond ticks still reach the output.
                var lenSeconds = Time.TotalMilliseconds - Math.Truncate(Time.TotalMilliseconds);
                return String.Format(StringFormat, (Time.Seconds), (Time.Milliseconds + lenSeconds));
            }
        }

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
                // Recomputes Time and notifies FormattedTime; the handler does not use its sender
                // or args.
                NumSpinner_Loaded(null, null);
            }
        }

        public String StringFormat
        {
            get
            {
                return (string)GetValue(StringFormatProperty);
            }
            set
            {
                SetValue(StringFormatProperty, value);
                NumSpinner_Loaded(null, null);
            }
        }
        public Collection<int> Times
        {
            get
            {
                return (Collection<int>) GetValue(TimesProperty);
            }
            set
            {
                SetValue(TimesProperty, value);
                NumSpinner_Loaded(null, null);
            }
        }
        public event RoutedEventHandler TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private static void StringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
        }
        private static void TimesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }
        private void Increment(object sender, RoutedEventArgs e)
        {
            // Stops at Count-1 so that Times[i+1] stays in range. At the last entry, or with a
            // Value not in the list, nothing changes and no event is raised. Example with the
            // default list: Value 1000 becomes 2000.
            for (int i = 0; i < Times.Count-1; i++)
            {
                if (Times[i].Equals(Value))
                {
                    Value = Times[i+1];
                    // Raised only after Value has been updated, so handlers read the new value.
                    var newEventArgs = new RoutedEventArgs(TimeChangedEvent);
                    RaiseEvent(newEventArgs);
                    return;
                }
            }
        }

        private void Decrement(object sender, RoutedEventArgs e)
        {
            // Starts at 1 so that Times[i-1] stays in range, and at the first entry nothing
            // changes. Example: Value 200 becomes 0.
            for (int i = 1; i < Times.Count; i++)
            {
                if (Times[i].Equals(Value))
                {
                    Value = Times[i-1];
                    var newEventArgs = new RoutedEventArgs(TimeChangedEvent);
                    RaiseEvent(newEventArgs);
                    return;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Skipped when no listener is attached.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
