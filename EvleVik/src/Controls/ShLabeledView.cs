/*
 * Holds a label's text and style as bindable properties for subclasses to use. A style change is
 * copied onto the Label in LabelControl if one is set. Label and LabelStyle only have getters, so
 * values arrive through bindings or SetValue.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class ShLabeledView : ContentView
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label),
            typeof(string),
            typeof(ShLabeledView),
            null,
            BindingMode.TwoWay);

        public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create(
            nameof(LabelStyle),
            typeof(Style),
            typeof(ShLabeledView),
            (Style)Application.Current.Resources["LabelPropertyNameStyle"],
            BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = (ShLabeledView)bindable;
                // A style set before LabelControl is assigned is not copied onto the label here.
                if (control.LabelControl != null)
                {
                    control.LabelControl.Style = (Style)newValue;
                }
            });

        public virtual string Label
        {
            get => (string)GetValue(LabelProperty);
        }

        public virtual Style LabelStyle
        {
            get => (Style)GetValue(LabelStyleProperty);
        }

        Label labelControl;

        protected virtual Label LabelControl
        {
            get => labelControl;
            set
            {
                // Assigning the same label again returns early, so no change notification is
                // raised.
                if (Equals(labelControl, value))
                {
                    return;
                }
                labelControl = value;
                // The caller name makes this raise a change for "LabelControl".
                OnPropertyChanged();
            }
        }
    }
}
