using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Input;

namespace WP7Sliders
{
    public partial class RSlider : UserControl
    {
        /// <summary>
        /// Indentify the dependency property of the value of the slider
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(double), typeof(RSlider), new PropertyMetadata(50d,new PropertyChangedCallback(onValueChanged)));
        /// <summary>
        /// Identifies the dependency property of the thickness of the slider
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(double), typeof(RSlider),new PropertyMetadata(12d,new PropertyChangedCallback(onThicknessChanged)));
        /// <summary>
        /// Identifies the dependency property of the sensitive area height
        /// </summary>
        public static readonly DependencyProperty TouchHeightProperty =
            DependencyProperty.Register("TouchHeight", typeof(double), typeof(RSlider), new PropertyMetadata(100d,new PropertyChangedCallback(onTouchHeightChanged)));
        /// <summary>
        /// Identifies the dependency property of the Maximum value
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RSlider), new PropertyMetadata(100d,new PropertyChangedCallback(onMaximumChanged)));
        /// <summary>
        /// Identifies the dependency property of the Minimum value
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RSlider), new PropertyMetadata(0d,new PropertyChangedCallback(onMinimumChanged)));
        /// <summary>
        /// Identifies the dependency property of the large step increment when dragging or tapping
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.Register("LargeChange", typeof(double), typeof(RSlider), new PropertyMetadata(10d,new PropertyChangedCallback(onLargeChangeChanged)));
        /// <summary>
        /// Identifier the dependency property of the small inrementation step
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(RSlider), new PropertyMetadata(1d, new PropertyChangedCallback(onSmallChangeChanged)));
       
        /// <summary>
        /// Pixel width of the filled bar, calculated by setThumbPosition and bound to
        /// RSliderHilite.
        /// </summary>
        public static readonly DependencyProperty ThumbPositionProperty =
            DependencyProperty.Register("ThumbPosition", typeof(double), typeof(RSlider), null);
        /// <summary>
        /// Gets or sets slider position
        /// </summary>
        [Description("Gets or sets slider position")]
        [Category("Common Properties")]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Gets or sets slider bar thickness
        /// </summary>
        [Description("Gets or sets slider bar thickness")]
        [Category("Common Properties")]
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set {SetValue(ThicknessProperty, value);}
        }
        /// <summary>
        /// Gets or sets height of touch sensing region
        /// </summary>
        [Description("Gets or sets height of touch sensing region")]
        [Category("Common Properties")]
        public double TouchHeight
        {
            get { return (double)GetValue(TouchHeightProperty); }
            set { SetValue(TouchHeightProperty, value); }
        }
        /// <summary>
        /// Gets or sets slider maximum value
        /// </summary>
        [Category("Common Properties")]
        [Description("Gets or sets slider maximum value")]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        /// <summary>
        /// Gets or sets slider minimum value
        /// </summary>
        [Description("Gets or sets slider minimum value")]
        [Category("Common Properties")]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        /// <summary>
        /// Gets or sets slider major step value
        /// </summary>
        [Description("Gets or sets slider major step value")]
        [Category("Common Properties")]
        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }
        /// <summary>
        /// Gets or sets slider minor step value
        /// </summary>
        [Category("Common Properties")]
        [Description("Gets or sets slider minor step value")]
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }
        public double ThumbPosition
        {
            get { return (double)GetValue(ThumbPositionProperty); }
            set { SetValue(ThumbPositionProperty, value); }
        }
        /// <summary>
        /// Validate changes to the slider bar thickness
        /// </summary>
        private static void onThicknessChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            RSlider rsdr = (RSlider)d;
            double val = (double)e.NewValue;
            // Not Negative
            if (val < 0)
                d.SetValue(e.Property, 0d);
            // Thickness may not exceed the touch area; this check uses the raw value even after
            // the negative case above has reset it.
            if (val > rsdr.TouchHeight)
                d.SetValue(e.Property, rsdr.TouchHeight);
        }
        /// <summary>
        /// Validate changes to the slider position
        /// </summary>
        private static void onValueChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            RSlider rsdr = (RSlider)d;
            double val = (double)e.NewValue;
            // _thumbValue holds the unsnapped, clamped position; Value itself is only written by
            // setThumbPosition after snapping.
            rsdr._thumbValue = val;
            // Check within range
            if (val < rsdr.Minimum)
            {
                rsdr._thumbValue = rsdr.Minimum;
            }
            if (val > rsdr.Maximum)
                rsdr._thumbValue = rsdr.Maximum;
            rsdr.setThumbPosition();
        }
        /// <summary>
        /// Validate changes to the height of the touch area
        /// </summary>
        private static void onTouchHeightChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            RSlider rsdr = (RSlider)d;
            double val = (double)e.NewValue;
            // Must be thicker than slider bar
            if (val < rsdr.Thickness)
                d.SetValue(e.Property, rsdr.Thickness);
        }
        /// <summary>
        /// Validate changes to the minimum value of the slider
        /// </summary>
        private static void onMinimumChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            RSlider rsdr = (RSlider)d;
            double val = (double)e.NewValue;
            // Keeps the requested minimum and moves Maximum one small step above it; a Maximum
            // set afterwards replaces that.
            if (val > rsdr.Maximum)
                d.SetValue(MaximumProperty, val + rsdr.SmallChange);
            // Drags the held value up with the new minimum so the thumb never sits below the
            // range.
            if (val > rsdr._thumbValue)
                rsdr._thumbValue = val;
            rsdr.setThumbPosition();
        }
        /// <summary>
        /// Validate changes to the maximum value of the slider
        /// </summary>
        private static void onMaximumChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            RSlider rsdr = (RSlider)d;
            double val = (double)e.NewValue;
            // Keeps the requested maximum and moves Minimum one small step below it; a Minimum
            // set afterwards replaces that.
            if (val < rsdr.Minimum)
                d.SetValue(MinimumProperty, val - rsdr.SmallChange);
            // Pulls the held value down with the new maximum so the thumb stays inside the range.
            if (val < rsdr._thumbValue)
                rsdr._thumbValue = val;
            rsdr.setThumbPosition();
        }
        /// <summary>
        /// Validate changes to the minor step increment
        /// </summary>
        private static void onSmallChangeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            double val = (double)e.NewValue;
            // Not Zero
            if (val <= 0)
                d.SetValue(e.Property, 1d);
        }
        /// <summary>
        /// Validate changes to the majour step increment
        /// </summary>
        private static void onLargeChangeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            double val = (double)e.NewValue;
            // Not Zero
            if (val <= 0)
                d.SetValue(e.Property, 10d);
        }
        /// <summary>
        /// Unsnapped position in value units, kept between Minimum and Maximum.
        /// </summary>
        private double _thumbValue;
        /// <summary>
        /// True once the current manipulation has moved; cleared at the start and end of each
        /// gesture.
        /// </summary>
        private bool _thumbDrag;
        /// <summary>
        /// Class Constructor
        /// </summary>
        public RSlider()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        // Value Changed Event
        public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

        public event ValueChangedEventHandler ValueChanged;

        void onValueChanged(ValueChangedEventArgs e)
        {
            // Raised after every setThumbPosition call, including the ones made while validating
            // Minimum and Maximum.
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// When the control is loaded initialize the slider control
        /// </summary>
        private void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            _thumbValue = this.Value;
            // Read only once the control is loaded, because before layout the grid width is zero
            // and the thumb position would come out as zero.
            this.setThumbPosition();
        }
        /// <summary>
        /// Move the thumb while it is being dragged
        /// </summary>
        private void ThumbDrag_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // Calculate the new slider value in terms of rendered pixels
            double newthumb = _thumbValue + ((e.DeltaManipulation.Translation.X) * (Maximum - Minimum) / RSliderGrid.ActualWidth);
            // If the value is new, it is a drag event
            if (_thumbValue != newthumb)
                _thumbDrag = true;
            // Validate the value is within range
            if (newthumb < Minimum)
                newthumb = Minimum;
            if (newthumb > Maximum)
                newthumb = Maximum;
            _thumbValue = newthumb;
            this.setThumbPosition();
        }
        /// <summary>
        /// Reset the drag indicator
        /// </summary>
        private void ThumbDrag_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            _thumbDrag = false;
        }
        /// <summary>
        /// Make sure that drag operations and Tap operations are not confused
        /// </summary>
        private void ThumbDrag_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            Point pos;
            if (_thumbDrag == false)
            {
                // Caculate where thumb was
                pos = e.ManipulationOrigin;
                // The hilite width equals ThumbPosition, so left of the filled bar end steps down
                // and right of it steps up; a tap exactly on the end does nothing.
                if (pos.X < RSliderHilite.ActualWidth)
                {
                    this.decrementMajor();
                }
                if (pos.X > RSliderHilite.ActualWidth)
                {
                    this.incrementMajor();
                }
            }
            // Clear drag indicator
            _thumbDrag = false;
        }
        /// <summary>
        /// Increase the value by the major step
        /// </summary>
        private void incrementMajor()
        {
            // Starts from the snapped Value, not _thumbValue, and may go past Maximum;
            // setThumbPosition clamps the result.
            _thumbValue = this.Value + this.LargeChange;
            this.setThumbPosition();
        }
        /// <summary>
        /// Decrease the value by the major step
        /// </summary>
        private void decrementMajor()
        {
            _thumbValue = this.Value - this.LargeChange;
            this.setThumbPosition();
        }
        /// <summary>
        /// Validate the setting of the thumb position
        /// </summary>
        private void setThumbPosition()
        {
            double newval;
            // Calculate allowed slider increments
            newval = Math.Round((_thumbValue - this.Minimum) / (this.SmallChange)) * (this.SmallChange) + this.Minimum;
            // Validate range
            if (newval > this.Maximum)
                newval = this.Maximum;
            if (newval < Minimum)
                newval = Minimum;
            // Setting Value re-enters onValueChanged, which copies the snapped value into
            // _thumbValue and calls this method again; the second pass finds the same value, so
            // the dependency property system stops further change callbacks, but listeners may
            // still hear the value twice. The unsnapped position is put back afterwards so a drag
            // keeps following the finger.
            double thumbValue = _thumbValue;
            SetValue(ValueProperty, newval);
            _thumbValue = thumbValue;
            // Calculate thumb position
            SetValue(ThumbPositionProperty,RSliderGrid.ActualWidth * (Value - Minimum) /(Maximum - Minimum));
            // Notify listeners
            onValueChanged(new ValueChangedEventArgs(newval));
        }

    }
    /// <summary>
    /// Arguments for value changed events
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public double Value { get; set; }
        public ValueChangedEventArgs(double val)
        {
            Value = val;
        }

    }
}
