/*
 * Draws a ring of wedge-shaped segments sized to the control and animates a spinning fade by
 * running AnimationState from 0 to 1 forever over Duration. Each change of AnimationState or
 * BaseColor recomputes every segment's brush alpha, a size or InnerRadius change rebuilds the
 * segments, and a Duration change restarts the animation. Visibility and IsEnabled start or stop
 * the animation. prepareSegments fills Children and _brushes together, and updateColors relies on
 * both having the same count.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ToolboxCommon
{
    public class Throbber : Grid
    {
        #region Dependency Property Declarations

        /// <summary>
        /// Driven by the animation rather than by callers; each animated value triggers
        /// updateColors through the callback.
        /// </summary>
        static readonly DependencyProperty animationStateProp =
            DependencyProperty.Register("AnimationState",
                 typeof(double), typeof(Throbber), new PropertyMetadata(0.0, new PropertyChangedCallback(throbberColorsChanged)));

        static readonly DependencyProperty baseColorProp =
            DependencyProperty.Register("BaseColor",
                 typeof(Color), typeof(Throbber), new PropertyMetadata(Colors.Black, new PropertyChangedCallback(throbberColorsChanged)));

        static readonly DependencyProperty durationProp =
            DependencyProperty.Register("Duration",
                 typeof(Duration), typeof(Throbber), new PropertyMetadata(new Duration(TimeSpan.FromSeconds(1.0)), new PropertyChangedCallback(durationChanged)));

        /// <summary>
        /// A fraction of half the size: 0.5 puts the inner edge halfway between the center and the
        /// outer edge.
        /// </summary>
        static readonly DependencyProperty innerRadiusProp =
            DependencyProperty.Register("InnerRadius",
                 typeof(double), typeof(Throbber), new PropertyMetadata(0.5, new PropertyChangedCallback(radiusChanged)));

        /// <summary>
        /// One brush per segment, in the same order as Children, so alpha changes need no new
        /// Paths.
        /// </summary>
        private SolidColorBrush[] _brushes;

        #endregion

        #region Constructor

        /// <summary>
        /// At construction ActualWidth and ActualHeight are 0, so the first segments collapse to a
        /// point; the size handling in OnPropertyChanged rebuilds them after layout, and Loaded
        /// colors them once.
        /// </summary>
        public Throbber()
        {
            prepareSegments();
            startAnimation();
            Loaded += (o, e) => { updateColors(); };
        }

        #endregion

        #region Animation

        void startAnimation()
        {
            // Clears any running animation before a new one starts, for example when Duration
            // changes.
            stopAnimation();

            DoubleAnimation animation = new DoubleAnimation(0, 1, Duration);
            animation.RepeatBehavior = RepeatBehavior.Forever;
            this.BeginAnimation(animationStateProp, animation);
        }

        void stopAnimation()
        {
            // Passing null removes the animation, so AnimationState falls back to its base value
            // 0.0.
            this.BeginAnimation(animationStateProp, null);
        }

        #endregion

        #region Drawing
        void prepareSegments()
        {
            double totalAngle = Math.PI * 2.0;
            const double twelfth = Math.PI / 6.0;
            // segmentStep is pi/12 (15 degrees); each pass consumes two steps, one for the wedge
            // and one for the gap after it.
            const double segmentStep = twelfth / 2;

            var segments = new List<PathGeometry>();

            //Code to draw radial segments
            double innerR = ((ActualWidth / 2.0) * InnerRadius);
            // Separate horizontal and vertical radii make the ring an ellipse in a non-square
            // control; for example, width 100 and InnerRadius 0.5 give innerR 25 and outerR 50.
            double innerRY = ((ActualHeight / 2.0) * InnerRadius);
            double outerR = ActualWidth / 2.0;
            double outerRY = ActualHeight / 2.0;

            double phiCenter = ActualWidth / 2.0;
            double phiCenterY = ActualHeight / 2.0;

            // Starting half a step before 0 centers the first wedge on angle 0; WPF's y axis
            // points down, so growing angles run clockwise.
            double angleStart = -segmentStep / 2;
            double angleStop = totalAngle - segmentStep;

            double angle;
            // Trace: angle starts at -pi/24 and grows by pi/6 per pass while it stays below
            // 23pi/12, which gives 12 wedges, each 15 degrees wide and centered on multiples of 30
            // degrees.
            for (angle = angleStart; angle < angleStop; angle += segmentStep)
            {
                var startPoint = new Point(Math.Cos(angle) * innerR + phiCenter, Math.Sin(angle) * innerRY + phiCenterY);

                List<PathSegment> pathSegments = new List<PathSegment>();
                pathSegments.Add(new LineSegment(new Point(Math.Cos(angle) * outerR + phiCenter, Math.Sin(angle) * outerRY + phiCenterY), false));
                // Advancing inside the body moves to the wedge's far edge; the loop increment then
                // skips the gap.
                angle += segmentStep;
                pathSegments.Add(new LineSegment(new Point(Math.Cos(angle) * outerR + phiCenter, Math.Sin(angle) * outerRY + phiCenterY), false));
                pathSegments.Add(new LineSegment(new Point(Math.Cos(angle) * innerR + phiCenter, Math.Sin(angle) * innerRY + phiCenterY), false));

                PathFigureCollection pathFigures = new PathFigureCollection
                {
                    new PathFigure(startPoint, pathSegments, true)
                };

                segments.Add(new PathGeometry(pathFigures));
            }

            // The old Paths and brushes are discarded; new brushes start transparent until the
            // next updateColors call.
            this.Children.Clear();
            this._brushes = new SolidColorBrush[segments.Count];



            for (int i = 0, count = segments.Count; i < count; i++)
            {
                Path newSegment = new Path();
                newSegment.Data = segments[i];
                _brushes[i] = new SolidColorBrush();
                newSegment.Fill = _brushes[i];

                this.Children.Add(newSegment);
            }
        }
        #endregion

        #region Colors
        void updateColors()
        {
            // The alpha step between neighbouring segments; with 12 segments it is 1/12, about
            // 0.083.
            double opacity = 1.0 / this.Children.Count;

            double cursor = (double)this.GetValue(animationStateProp);
            Color color = this.BaseColor;
            double alpha = color.A;

            for (int i = 0, count = _brushes.Length; i < count; i++)
            {
                // Alpha is scaled and truncated: with A = 255 and cursor 0.5 the result is 127.
                color.A = (byte)(alpha * cursor);
                _brushes[i].Color = color;

                cursor -= opacity;
                // Wrapping keeps the cursor in the 0 to 1 range: from 0.5 it falls by about 0.083
                // per segment, goes below zero around the seventh segment, and is brought back
                // near 1, so the brightest wedge moves to higher indexes as AnimationState grows.
                if (cursor < 0)
                    cursor += 1;
            }
        }
        #endregion

        /// <summary>
        /// Size changes rebuild the geometry; a change to Visibility or IsEnabled starts the
        /// animation when the control is visible or enabled and stops it otherwise.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == FrameworkElement.ActualHeightProperty ||
                e.Property == FrameworkElement.ActualWidthProperty)
            {
                prepareSegments();
            }
            else if (e.Property == UIElement.VisibilityProperty)
            {
                (((Visibility)Visibility) == Visibility.Visible ? (ActionOnNoArgDelegate)startAnimation : stopAnimation).Invoke();
            }
            else if (e.Property == UIElement.IsEnabledProperty)
            {
                (IsEnabled ? (ActionOnNoArgDelegate)startAnimation : stopAnimation).Invoke();
            }
        }

        #region Events

        /// <summary>
        /// Invoked for both AnimationState and BaseColor changes.
        /// </summary>
        static void throbberColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Throbber).updateColors();
        }

        /// <summary>
        /// Restarting sets AnimationState back to 0, so the spin restarts from the first position.
        /// </summary>
        static void durationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Throbber).startAnimation();
        }

        static void radiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Throbber).prepareSegments();
        }
        #endregion

        #region Properties

        public Color BaseColor
        {
            get { return (Color)GetValue(baseColorProp); }
            set { SetValue(baseColorProp, value); }
        }

        /// <summary>
        /// Setting this restarts the animation through durationChanged.
        /// </summary>
        public Duration Duration
        {
            get { return (Duration)GetValue(durationProp); }
            set { SetValue(durationProp, value); }
        }

        /// <summary>
        /// Setting this rebuilds every segment through radiusChanged.
        /// </summary>
        public double InnerRadius
        {
            get { return (double)GetValue(innerRadiusProp); }
            set { SetValue(innerRadiusProp, value); }
        }

        #endregion
    }
}
