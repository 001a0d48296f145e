/*
 * Builds an OxyPlot chart model for binding. It has two vertical axes stacked in the lower and
 * upper halves of the plot over one shared horizontal axis, three empty line series, and one line
 * annotation the user can drag with the left mouse button. The drag is tracked by a flag captured
 * by the annotation's mouse handlers, so MouseDown must come before MouseMove can move the line,
 * and MouseUp clears the flag. Each accepted move rewrites the line's position and label from the
 * first axis and raises AnnotationChanged. When the first axis changes its range, a line that fell
 * outside it is pulled back to the middle.
 */
using common_proc;
using System;
using System.Linq.Expressions;
using OxyPlot;

namespace common_sp.Graph
{
    public class ViewModel_Graph_2 : Observable
    {
        /// <summary>
        /// Backing field for Model, compared by reference in the setter.
        /// </summary>
        private PlotModel model;

        public double dddd { get; set; }

        public event EventHandler<EventArgs> PolosasChanged;

        /// <summary>
        /// Raises PolosasChanged with this view model as sender, and returns quietly when nothing
        /// is subscribed.
        /// </summary>
        protected virtual void OnPolosasChanged(
          EventArgs e)
        {
            if (this.PolosasChanged == null)
                return;
            EventHandler<EventArgs> eventHandler = this.PolosasChanged;
            eventHandler((object)this, e);
        }

        public event EventHandler<EventArgs> AnnotationChanged;

        /// <summary>
        /// Same pattern for AnnotationChanged, which the drag handler raises after each accepted
        /// move of the line.
        /// </summary>
        protected virtual void OnAnnotationChanged(
            EventArgs e)
        {
            if (this.AnnotationChanged == null)
                return;
            EventHandler<EventArgs> eventHandler = this.AnnotationChanged;
            eventHandler((object)this, e);
        }

        public ViewModel_Graph_2()
        {
            // The log lines read the second argument back as Model.Subtitle.
            PlotModel tmpO = new PlotModel(" ", "График");
            // Lower vertical axis, covering 0.001 to 0.5 of the plot height. Added first, it
            // becomes Axes[0], whose range and title the annotation code and ChangeYAxe read.
            LinearAxis axisY1 = new LinearAxis(AxisPosition.Left)
            {
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "ось Y",
                StartPosition = 0.001,
                EndPosition = 0.5
            };
            tmpO.Axes.Add(axisY1);


            LinearAxis axisX = new LinearAxis(AxisPosition.Bottom)
            {
                MinimumPadding = 0.001,
                MaximumPadding = 0.01,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "ось Х"
            };
            tmpO.Axes.Add(axisX);

            // Upper vertical axis starts at 0.51, leaving a small gap above the lower one.
            LinearAxis axisY2 = new LinearAxis(AxisPosition.Left)
            {
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "ось Y",
                StartPosition = 0.51,
                EndPosition = 1
            };
            tmpO.Axes.Add(axisY2);

            // Three series with empty titles and no markers; no points are added here.
            var lineseriesT = new LineSeries("")
            {
                MarkerType = MarkerType.None
            };

            var lineseriesB = new LineSeries("")
            {
                MarkerType = MarkerType.None
            };


            var lineseriesR = new LineSeries("")
            {
                MarkerType = MarkerType.None
            };
            tmpO.Series.Add(lineseriesT);
            tmpO.Series.Add(lineseriesB);
            tmpO.Series.Add(lineseriesR);

            // Создание линии на графике. Линия "положения резца"
            var annotation = new LineAnnotation()
            {
                Type = LineAnnotationType.LinearEquation,
                Y = 0
            };

            // Drag state shared by the three handler lambdas through the closure; only MouseDown
            // sets it and only MouseUp clears it.
            bool boMouseDown = false;
            annotation.MouseDown += (s, e) =>
            {
                // Only do when your left mouse button is pressed
                if (e.ChangedButton != OxyMouseButton.Left) return;

                System.Console.WriteLine(string.Format("{0} MouseDown {1} e.POS x={2} y={3}",
                  this.Model.Subtitle, annotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()
                  ));

                //make the lineannotation thicker, so you know it's you who grabbed it
                annotation.StrokeThickness = annotation.StrokeThickness * 5;
                // Redraws without updating data, so only the thicker stroke shows.
                tmpO.RefreshPlot(false);

                boMouseDown = true;

                //handle the event so that the plotview does not further handle the event, which could cause the plot to pan (dragging with your mouse).
                e.Handled = true;
            };

            annotation.MouseMove += (s, e) =>
            {
                // Moves without a prior press are only logged and not marked handled, so the plot
                // view keeps its normal behaviour.
                if (!boMouseDown)
                {
                    System.Console.WriteLine(string.Format("----{0} MouseMove - но MouseDown -- e.POS x={2} y={3}",
                     this.Model.Subtitle, annotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));
                    return;
                }

                // Positions where both screen coordinates are negative are skipped, so the line
                // keeps its last Y.
                if (0 > e.Position.X)
                {
                    if (0 > e.Position.Y)
                    {
                        System.Console.WriteLine(string.Format("----{0} MouseMove --- e.POS x={2} y={3}",
                          this.Model.Subtitle, annotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));

                        return;
                    }
                }

                // Converts the screen point to data coordinates; only Y is kept, so the line moves
                // vertically.
                annotation.Y = annotation.InverseTransform(e.Position).Y;

                System.Console.WriteLine(string.Format("{0} MouseMove {1} e.POS x={2} y={3}",
                  this.Model.Subtitle, annotation.Y.ToString(), e.Position.X.ToString(), e.Position.Y.ToString()));

                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // Label placement, for example: with an actual range of 0 to 10 on Axes[0]
                        // the center is 5, so a line at 3 gets Bottom alignment and one at 7 gets
                        // Top.
                        double plotCenter = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;

                        annotation.TextVerticalAlignment = (annotation.Y < plotCenter) ? OxyPlot.VerticalTextAlign.Bottom : (OxyPlot.VerticalTextAlign.Top);
                        // The axis title becomes literal text in a custom numeric format, so 3.456
                        // turns into "3.46 ось Y".
                        annotation.Text = (annotation.Y).ToString(string.Format("0.00 {0}", tmpO.Axes[0].Title));

                        this.OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                //handle the event so that the plotview does not further handle the event, which could cause the plot to pan (dragging with your mouse).
                e.Handled = true;
            };

            annotation.MouseUp += (s, e) =>
            {
                // Clears the drag flag and divides the thickness by 5, which undoes the
                // multiplication done on MouseDown.
                boMouseDown = false;
                // make the lineannotation its original thickness
                annotation.StrokeThickness = annotation.StrokeThickness / 5;
                tmpO.RefreshPlot(false);

                //handle the event so that the plotview does not further handle the event, which could cause the plot to pan (dragging with your mouse).
                e.Handled = true;
            };

            tmpO.Annotations.Add(annotation);


            Model = tmpO;

            // Hooks the first axis's range changes and sets the initial label, "0.00 ось Y" for Y
            // = 0. It also attaches OnMoveLine as a second MouseMove handler, added after the drag
            // lambda.
            if (Model.Annotations != null && Model.Annotations.Count > 0)
            {
                // Заложить изменение позиции текстовой метки линии резца 
                // при изменении границ графика  
                Model.Axes[0].AxisChanged += ChangeYAxe;
                // Первоначальный текст линии резца 
                Model.Annotations[0].Text = ((LineAnnotation)Model.Annotations[0]).Y.ToString(
                    string.Format("0.00 {0}", Model.Axes[0].Title));

                ((LineAnnotation)Model.Annotations[0]).MouseMove += OnMoveLine;
            }
        }

        /// <summary>
        /// Logs the current label on every move over the line, whether dragging or not, and marks
        /// the event handled.
        /// </summary>
        private void OnMoveLine(object sender, OxyPlot.OxyMouseEventArgs e)
        {
            if (this.Model.Annotations != null && this.Model.Annotations.Count > 0)
            {
                    System.Console.WriteLine(this.Model.Subtitle + " Позиция Y =  " + this.Model.Annotations[0].Text);
            }

            // handle the event so that the plotview does not further handle the event, which could cause the plot to pan (dragging with your mouse).
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the line inside the first axis's visible range. For example, after a zoom to 0 to
        /// 10, a line at 12 moves to 5 and its label becomes "5.00 ось Y"; a line already inside
        /// the range is left alone.
        /// </summary>
        private void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            if (Model != null && this.Model.Annotations != null && this.Model.Annotations.Count > 0)
            {
                if (((LineAnnotation)Model.Annotations[0]).Y > Model.Axes[0].ActualMaximum ||
                                   ((LineAnnotation)Model.Annotations[0]).Y < Model.Axes[0].ActualMinimum)
                {
                    // New position the y-Annotation is because the Y-axis has changed (from the event declaration in constructor)
                    ((LineAnnotation)Model.Annotations[0]).Y = (Model.Axes[0].ActualMaximum + Model.Axes[0].ActualMinimum) / 2;
                    Model.Annotations[0].Text = ((LineAnnotation)Model.Annotations[0]).Y.ToString(
                    string.Format("0.00 {0}", Model.Axes[0].Title));
                }
            }
        }

        public PlotModel Model
        {
            get
            {
                return this.model;
            }
            set
            {
                // Assigning the same model again raises no notification.
                if (this.model == value)
                    return;
                this.model = value;
                // The notification names Model through an expression instead of a string.
                this.RaisePropertyChanged<object>((Expression<Func<object>>)(() => (object)this.Model));
            }
        }


        private bool SaveToXmlFile()
        {
            return true;
        }

        /// <summary>
        /// Plain data holder with a label and three numeric values; nothing in this class creates
        /// or fills one.
        /// </summary>
        public class Item
        {
            public string Label { get; set; }

            public double Value1 { get; set; }

            public double Value2 { get; set; }

            public double Value3 { get; set; }
        }
    }
}
