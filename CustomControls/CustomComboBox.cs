/*
 * Shows a status badge to the left of a WPF ComboBox by drawing it in an adorner. While Pending is
 * true the badge is a yellow circle with "!"; otherwise it is a green circle with a check mark,
 * and each state sets its own tooltip. The constructor creates one adorner, and OnApplyTemplate
 * adds it to the element's adorner layer. Each change to Pending invalidates that adorner, so
 * OnRender redraws it from the current Pending value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Globalization;

namespace Pelbemex.GarleDor.CustomControls
{
    public class CustomComboBox : ComboBox
    {
        /// <summary>
        /// Pending defaults to false, so a new box shows the up-to-date badge until it is set.
        /// </summary>
        public static readonly DependencyProperty PendingProperty =
            DependencyProperty.Register("Pending", typeof(bool), typeof(CustomComboBox),
                                        new FrameworkPropertyMetadata(OnPendingChanged));

        public bool Pending
        {
            get { return (bool)GetValue(PendingProperty); }
            set { SetValue(PendingProperty, value); }
        }

        private Adorner customAdorner;
        public Adorner CustomAdorner { get { return customAdorner; } }

        public static void OnPendingChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var customComboBox = ((CustomComboBox)source);

            // InvalidateVisual makes TestAdorner.OnRender run again, and that run reads the new
            // Pending value.
            customComboBox.CustomAdorner.InvalidateVisual();
        }

        public CustomComboBox()
        {
            // The adorner is built here so that it already exists before any Pending change
            // callback reaches it.
            this.customAdorner = new TestAdorner(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each time a template is applied, the same adorner instance is added to the layer
            // found at that moment.
            ApplyAdorner();
        }

        public void ApplyAdorner()
        {
            AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(this);

            myAdornerLayer.Add(this.CustomAdorner);
        }

        public class TestAdorner : Adorner
        {
            public TestAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                Rect adornedElementRect = new Rect(AdornedElement.RenderSize);

                SolidColorBrush renderBrush;
                SolidColorBrush textBrush;
                String renderString;

                if (((CustomComboBox)AdornedElement).Pending)
                {
                    renderBrush = new SolidColorBrush(Colors.Yellow);
                    textBrush = new SolidColorBrush(Colors.Black);
                    renderString = "!";
                    this.ToolTip = "Pending";
                }
                else
                {
                    renderBrush = new SolidColorBrush(Colors.Green);
                    textBrush = new SolidColorBrush(Colors.White);
                    renderString = "✓";
                    this.ToolTip = "Up-to-date";
                }

                // The center sits half the box's height to the left of its left edge and is
                // centered vertically, so a height of 24 gives a center of (-12, 12).
                Point renderPoint = new Point(
                                    adornedElementRect.Left - (adornedElementRect.Height / 2),
                                    adornedElementRect.Top + (adornedElementRect.Height / 2));

                // The radius is a quarter of the height, so a height of 24 gives 6 and the circle
                // spans x from -18 to -6, outside the box.
                Double circleRadius = (adornedElementRect.Height / 2) * 0.5;

                Pen renderPen = new Pen(new SolidColorBrush(Colors.Gray), 1);

                drawingContext.DrawEllipse(
                                    renderBrush,
                                    renderPen,
                                    renderPoint,
                                    circleRadius, circleRadius);

                // The font size is 80% of the diameter, so a radius of 6 gives 9.6. A zero height
                // gives 0, which is replaced by 1 because FormattedText needs a positive size.
                double desiredFontSize = circleRadius * 2 * 0.8;
                if (desiredFontSize == 0)
                    desiredFontSize = 1;

                var typeface = new Typeface("Arial");

                var formattedText = new FormattedText(
                    renderString,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    desiredFontSize,
                    textBrush);

                // Shifting by half the text's width and height centers the glyph on the circle's
                // center.
                Point textPoint = new Point(
                    (renderPoint.X - formattedText.MinWidth / 2),
                    (renderPoint.Y - (formattedText.Height / 2)));

                drawingContext.DrawText(formattedText, textPoint);
            }
        }
    }
}
