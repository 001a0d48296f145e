/*
 * Produces a DrawingBrush whose fill-coloured block slides endlessly from left to right across a
 * bar of the given width and height, for use as a moving progress-bar highlight in a
 * multi-binding. The block starts just left of the visible area. A looping animation shifts it
 * right by twice the width, then holds for one second before repeating. Input that is missing,
 * mistyped or not a positive finite size yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    public class ProgressBarConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var doubleType = typeof(double);
            if (values == null || values.Length != 3 ||
                values[0] == null || values[1] == null || values[2] == null ||
                !(values[0] is Brush) || !doubleType.IsInstanceOfType(values[1]) || !doubleType.IsInstanceOfType(values[2]))
            {
                return null;
            }

            var fill = (Brush)values[0];
            var width = (double)values[1];
            var height = (double)values[2];
            if (width <= 0 || double.IsInfinity(width) || double.IsNaN(width)
                || height <= 0 || double.IsInfinity(height) || double.IsNaN(height))
            {
                return null;
            }

            // Viewbox and Viewport both span from -width to +width. The element's own area, 0 to
            // width, is the right half of that span, so the block drawn from -width to 0 starts
            // fully out of sight.
            var brush = new DrawingBrush()
            {
                Viewbox = new Rect(-width, 0, width * 2, height),
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(-width, 0, width * 2, height),
                ViewportUnits = BrushMappingMode.Absolute,
                TileMode = TileMode.None,
                Stretch = Stretch.None,
            };

            var drawingGroup = new DrawingGroup();
            using (var drawingContext = drawingGroup.Open())
            {
                drawingContext.DrawRectangle(fill, null, new Rect(-width, 0, width, height));
            }

            // The block travels 2×width at 200 units per second. For a width of 300 the slide
            // takes 3 s, and with the 1 s pause each cycle lasts 4 s.
            var translateTime = TimeSpan.FromSeconds(width * 2 / 200);
            var pauseTime = TimeSpan.FromSeconds(1);
            var translateAnimation = new DoubleAnimationUsingKeyFrames()
            {
                BeginTime = TimeSpan.Zero,
                Duration = new Duration(translateTime + pauseTime),
                RepeatBehavior = RepeatBehavior.Forever,
            };

            // With only this key frame, X moves from its base value of 0 to 2×width and then holds
            // there through the pause.
            translateAnimation.KeyFrames.Add(
                new LinearDoubleKeyFrame(width * 2, translateTime)
            );

            var translate = new TranslateTransform();
            translate.BeginAnimation(TranslateTransform.XProperty, translateAnimation);

            brush.Transform = translate;
            brush.Drawing = drawingGroup;

            return brush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
