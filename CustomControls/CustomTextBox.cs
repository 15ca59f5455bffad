using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pelbemex.GarleDor.CustomControls
{
    // Control with some property to render in the UI.
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// a dependency property is a representation of the property
        /// that is mediated and resolved by the dependency property system
        /// </summary>
        public static readonly DependencyProperty PendingProperty =
            DependencyProperty.Register
            (
                @"Pending",
                typeof(bool),
                typeof(CustomTextBox),
                new FrameworkPropertyMetadata(OnPendingChanged)
            );

        private Adorner customAdorner;

        public Adorner CustomAdorner
        {
            get { return this.customAdorner; }
        }

        public bool Pending
        {
            get { return (bool)GetValue(PendingProperty); }
            set { SetValue(PendingProperty, value); }
        }

        public static void OnPendingChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CustomTextBox textBox = (CustomTextBox)source;
            // Re-renders the adorner so the marker follows the new Pending value; the adorner is
            // created in the constructor, so it is never null here.
            textBox.CustomAdorner.InvalidateVisual();
        }

        /// <summary>
        /// Constructor that creates the Custom adorner and initialize it
        /// </summary>
        public CustomTextBox()
        {
            this.customAdorner = new TestAdorner(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The adorner layer is looked up after the template is applied, since it is found
            // through the visual tree.
            this.ApplyAdorner();
        }

        public void ApplyAdorner()
        {
            // Get the AdornerLayer of the Element
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);

            // Add the Adorner to the AdornerLayer
            adornerLayer.Add(this.CustomAdorner);
        }

        /// <summary>
        /// Simple adorner that draws a pending or up-to-date status marker
        /// beside the adorned text box
        /// </summary>
        public class TestAdorner : Adorner
        {
            /// <summary>
            /// Constructor for the CustomAdorner
            /// </summary>
            /// <param name="adornedElement">Element to be adorned</param>
            public TestAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
            }

            /// <summary>
            /// Override from Adorner, used for rendering every time
            /// </summary>
            /// <param name="drawingContext">Context used for the drawing</param>
            protected override void OnRender(DrawingContext drawingContext)
            {
                Rect renderRect = new Rect(this.AdornedElement.RenderSize);

                // draws a status marker for the adorned element
                var color = Colors.Green;
                var renderBrush = new SolidColorBrush(color);
                var textBrush = new SolidColorBrush(Colors.White);

                string indicator = "✓";
                // Pending switches the marker to black "!" on yellow; otherwise a white tick on
                // green.
                if (((CustomTextBox)this.AdornedElement).Pending)
                {
                    color = System.Windows.Media.Colors.Yellow;
                    renderBrush = new SolidColorBrush(color);
                    textBrush = new SolidColorBrush(Colors.Black);
                    indicator = "!";
                    this.ToolTip = "Pending";
                }
                else
                {
                    this.ToolTip = "Up-to-date";
                }

                // The center sits half the box height left of the box's left edge, so the marker
                // is drawn outside the text box, beside it.
                Point center = new Point((renderRect.Left - (renderRect.Height / 2)),
                    renderRect.Top + renderRect.Height / 2);
                // Radius is a quarter of the height; for a 20 px tall box the radius is 5 and the
                // circle is 10 px wide.
                double circleRadius = (renderRect.Height / 2) * 0.50;

                Pen renderPen = new Pen(new SolidColorBrush(Colors.Gray), 1);
                drawingContext.DrawEllipse(renderBrush, renderPen, center, circleRadius, circleRadius);

                // The glyph is 80% of the circle's diameter (8 for a radius of 5); zero height is
                // raised to 1 because FormattedText rejects a zero em size.
                double tickHeight = 2 * circleRadius * 0.8;
                if (tickHeight == 0)
                {
                    tickHeight = 1;
                }

                // indicator
                Typeface typeface = new Typeface("Arial");
                FormattedText text = new FormattedText(indicator,
                    System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, tickHeight, textBrush);
                // Offsetting by half the text width and height centres the glyph on the circle.
                Point centerForTick = new Point(center.X - (text.MinWidth / 2), center.Y - (text.Height / 2));
                drawingContext.DrawText(text, centerForTick);
            }
        }
    }
}
