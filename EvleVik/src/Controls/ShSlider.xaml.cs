using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    /// <inheritdoc />
    /// <summary>
    /// Add a slider to a screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShSlider : ShLabeledView
    {
        /// <summary>
        /// Identifies the <see cref="ValueProperty"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(double), typeof(ShSlider), 0.0, BindingMode.TwoWay);


        /// <summary>
        /// Identifies the <see cref="MinimumProperty"/> bindable property.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create("Minimum", typeof(double), typeof(ShSlider), 0.0, BindingMode.OneTime);

        /// <summary>
        /// Identifies the <see cref="MaximumProperty"/> bindable property.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create("Maximum", typeof(double), typeof(ShSlider), 100.0, BindingMode.OneTime);

        /// <summary>
        /// Identifies the <see cref="StepValueProperty"/> bindable property.
        /// </summary>
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create("StepValue", typeof(double), typeof(ShSlider), 1.0);


        public ShSlider()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which is what assigns LabelCtrl.
            LabelControl = LabelCtrl;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public virtual double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public virtual double Minimum => (double)GetValue(MinimumProperty);

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public virtual double Maximum => (double)GetValue(MaximumProperty);

        /// <summary>
        /// Gets the step value.
        /// </summary>
        /// <value>
        /// The step value.
        /// </value>
        public virtual double StepValue => (double)GetValue(StepValueProperty);

        private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;

            // Snaps to multiples of StepValue counted from zero, not from Minimum. Math.Round
            // sends midpoints to the even step: with StepValue 1, 2.5 becomes 2 and 3.5 becomes 4.
            // StepValue must not be zero.
            var rounded = System.Math.Round(e.NewValue / StepValue);

            // Assigning the snapped value raises ValueChanged again. That second pass rounds to
            // the same multiple, so nothing changes and the handler stops repeating. The TwoWay
            // binding carries the snapped value back to Value.
            slider.Value = rounded * StepValue;
        }
    }
}
