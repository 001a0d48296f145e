using System;
using OxyPlot;
using common_proc;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// View model for the signal plot, with two horizontal and two vertical cursors that the user
    /// drags with the left mouse button.
    /// </summary>
    public class ViewModelOscil_ch12 : Observable
    {
        /// <summary>
        /// Модель графика отображения
        /// </summary>
        private PlotModel modelOscil_ch12;

        public double dddd { set; get; }

        public class Item
        {
            public String Label { get; set; }

            public Double Value1 { get; set; }

            public Double Value2 { get; set; }

            public Double Value3 { get; set; }
        }
        /// <summary>
        /// Модель графика отображения
        /// </summary>
        public PlotModel ModelOscil_ch12
        {
            set
            {
                // The change notification is raised only when a different model is assigned, so
                // setting the same model again causes no redraw.
                if (modelOscil_ch12 != value)
                {
                    modelOscil_ch12 = value;
                    RaisePropertyChanged(() => ModelOscil_ch12);
                }
            }
            get
            {
                return modelOscil_ch12;
            }
        }

        /// <summary>
        /// Признак того, что полоса активна
        /// </summary>
        private Boolean Move_La1;

        /// <summary>
        /// Признак того, что полоса активна
        /// </summary>
        private Boolean Move_La2;

        /// <summary>
        /// Признак того, что полоса активна
        /// </summary>
        private Boolean Move_La3;

        /// <summary>
        /// Признак того, что полоса активна
        /// </summary>
        private Boolean Move_La4;

        /// <summary>
        /// Событие для механизма привязки. Событие необходимо для отслеживания перемещения
        /// полос (меток) на графике. Меняя положение полос, необходимо менять переменные,
        /// на которые они привязаны.
        /// </summary>
        public event EventHandler<EventArgs> PolosasChanged;
        /// <summary>
        /// Событие для механизма привязки. Вызов события при перемещении полос.
        /// </summary>
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            // The handler is copied to a local first, so the null check and the call use the same
            // delegate even if a subscriber detaches in between.
            var handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Событие для механизма привязки. Событие необходимо для отслеживания перемещения
        /// полос (меток) на графике. Меняя положение полос, необходимо менять переменные,
        /// на которые они привязаны.
        /// </summary>
        public event EventHandler<EventArgs> AnnotationChanged;
        /// <summary>
        /// Событие для механизма привязки. Вызов события при перемещении полос.
        /// </summary>
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            var handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ViewModelOscil_ch12()
        {
            // This spectrum model is built but never assigned to ModelOscil_ch12, and only tmpO is
            // exposed.
            PlotModel m = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            m.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "дБ"
            });
            m.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "Гц"
            });
            var series_1 = new LineSeries { Title = "спектр" };
            var series_2 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var series_3 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var series_4 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var series_5 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };

            // The signal plot. The vertical axis is fixed to ±7 V and time starts at 0 ms.
            PlotModel tmpO = new PlotModel { Title = "   ", Subtitle = "сигнал с блока 'ВЧ'" };
            var series_a = new LineSeries { Title = "Вход АЦП 1" };

            // Axis order matters: the cursor handlers read the vertical axis as Axes[0] and the
            // time axis as Axes[1].
            tmpO.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Minimum = -7.0,
                Maximum = 7.0,
                Title = "В"
            });
            tmpO.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MinimumPadding = 0.001,
                MaximumPadding = 0.01,
                MajorGridlineStyle = LineStyle.Solid,
                Minimum = 0.0,
                Title = "мс"
            });
            tmpO.Series.Add(series_a);
            // The four extra series stay empty here and are meant to be filled with data
            // elsewhere.
            tmpO.Series.Add(series_2);
            tmpO.Series.Add(series_3);
            tmpO.Series.Add(series_4);
            tmpO.Series.Add(series_5);
            ////
            /// Горизонтальная полоса 1
            LineAnnotation la1 = new LineAnnotation()
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = HorizontalTextAlign.Left,
                Y = 0.0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0.0
            };
            //
            // Обработчик события.
            // Определяет щелчок мыши левой кнопкой по объекту
            la1.MouseDown += (s, e) =>
            {
                // если нет перетаскивания, то его необходимо начать
                if (e.ChangedButton == OxyMouseButton.Left && !Move_La2 && !Move_La3 && !Move_La4)
                {
                    // Only one cursor may drag at a time, so a press on this cursor is ignored
                    // while any other Move_La flag is set.
                    Move_La1 = true;
                    // The line is drawn five times thicker while it is being dragged. MouseUp
                    // divides by the same factor, so every multiply must be paired with a divide
                    // or the thickness drifts.
                    la1.StrokeThickness *= 5.0;
                    tmpO.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            // Обработчик события.
            // Определяет перемещение мыши
            la1.MouseMove += (s, e) =>
            {
                // Выполняем перемещение объекта.
                la1.Y = la1.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // The midpoint of the vertical axis decides which side of the line the
                        // label goes on, so the text stays inside the plot. Example: on a -7 to 7
                        // axis the midpoint is 0.
                        Double dmid = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la1.TextVerticalAlignment = (la1.Y < dmid) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title is added to the number format, so the label reads like
                        // "H1 1.25 В".
                        la1.Text = String.Format("H1 {0}", la1.Y.ToString(String.Format("0.00 {0}", tmpO.Axes[0].Title)));
                        // Subscribers to AnnotationChanged are notified on every mouse move, not
                        // only when the drag ends.
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            // Обработчик события.
            // Определяет отпускание левой кнопки мыши
            la1.MouseUp += (s, e) =>
            {
                // заканчиваем перетаскивание
                Move_La1 = false;
                // This undoes the widening from MouseDown. It runs even when MouseDown did not
                // start a drag.
                la1.StrokeThickness /= 5.0;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            // ДОБАВЛЯЕМ ОБЪЕКТ НА ГРАФИК
            tmpO.Annotations.Add(la1);
            ////
            /// Горизонтальная полоса 2
            LineAnnotation la2 = new LineAnnotation()
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                Y = 0.0,
            };
            //
            // Обработчик события.
            // Определяет щелчок мыши левой кнопкой по объекту
            la2.MouseDown += (s, e) =>
            {
                // если нет перетаскивания, то его необходимо начать
                if (e.ChangedButton == OxyMouseButton.Left && !Move_La1 && !Move_La3 && !Move_La4)
                {
                    // Same single-drag rule as cursor H1: the press is ignored while another
                    // cursor is moving.
                    Move_La2 = true;
                    la2.StrokeThickness *= 5.0;
                    tmpO.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            // Обработчик события.
            // Определяет перемещение мыши
            la2.MouseMove += (s, e) =>
            {
                // Выполняем перемещение объекта.
                la2.Y = la2.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // Same label placement as H1, based on the vertical axis midpoint.
                        Double dmid = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la2.TextVerticalAlignment = (la2.Y < dmid) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la2.Text = String.Format("H2 {0}", la2.Y.ToString(String.Format("0.00 {0}", tmpO.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            // Обработчик события.
            // Определяет отпускание левой кнопки мыши
            la2.MouseUp += (s, e) =>
            {
                // заканчиваем перетаскивание
                Move_La2 = false;
                la2.StrokeThickness /= 5.0;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            // ДОБАВЛЯЕМ ОБЪЕКТ НА ГРАФИК
            tmpO.Annotations.Add(la2);
            ////
            /// Вертикальная полоса 1
            LineAnnotation la3 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Left,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0.0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0.0
            };
            //
            // Обработчик события.
            // Определяет щелчок мыши левой кнопкой по объекту
            la3.MouseDown += (s, e) =>
            {
                // если нет перетаскивания, то его необходимо начать
                if (e.ChangedButton == OxyMouseButton.Left && !Move_La1 && !Move_La2 && !Move_La4)
                {
                    // Same single-drag rule for the first vertical cursor.
                    Move_La3 = true;
                    la3.StrokeThickness *= 5.0;
                    tmpO.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            // Обработчик события.
            // Определяет перемещение мыши
            la3.MouseMove += (s, e) =>
            {
                // Выполняем перемещение объекта.
                la3.X = la3.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        // For the vertical cursors the time axis midpoint is used, and the
                        // comparison is reversed compared with the horizontal cursors.
                        Double dmid = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        la3.TextVerticalAlignment = (la3.X > dmid) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The label shows the time position in the time axis units, for example
                        // "V1 3.50 мс".
                        la3.Text = String.Format("V1 {0}", la3.X.ToString(String.Format("0.00 {0}", tmpO.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            // Обработчик события.
            // Определяет отпускание левой кнопки мыши
            la3.MouseUp += (s, e) =>
            {
                // заканчиваем перетаскивание
                Move_La3 = false;
                la3.StrokeThickness /= 5.0;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            // ДОБАВЛЯЕМ ОБЪЕКТ НА ГРАФИК
            tmpO.Annotations.Add(la3);
            ////
            /// Вертикальная полоса 2
            LineAnnotation la4 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0.0,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 1.0
            };
            //
            // Обработчик события.
            // Определяет щелчок мыши левой кнопкой по объекту
            la4.MouseDown += (s, e) =>
            {
                // если нет перетаскивания, то его необходимо начать
                if (e.ChangedButton == OxyMouseButton.Left && !Move_La1 && !Move_La2 && !Move_La3)
                {
                    // Same single-drag rule for the second vertical cursor.
                    Move_La4 = true;
                    la4.StrokeThickness *= 5.0;
                    tmpO.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            // Обработчик события.
            // Определяет перемещение мыши
            la4.MouseMove += (s, e) =>
            {
                // Выполняем перемещение объекта.
                la4.X = la4.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        Double dmid = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        la4.TextVerticalAlignment = (la4.X > dmid) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la4.Text = String.Format("V2 {0}", la4.X.ToString(String.Format("0.00 {0}", tmpO.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());

                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            // Обработчик события.
            // Определяет отпускание левой кнопки мыши
            la4.MouseUp += (s, e) =>
            {
                // заканчиваем перетаскивание
                Move_La4 = false;
                // This undoes the widening from MouseDown, as for the other cursors.
                la4.StrokeThickness /= 5.0;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            // ДОБАВЛЯЕМ ОБЪЕКТ НА ГРАФИК
            tmpO.Annotations.Add(la4);
            ////
            ModelOscil_ch12 = tmpO;
        }
    }
}
