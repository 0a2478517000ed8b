/*
 * Defines a reusable text-entry control. ShEntryView is a ContentView that holds the bindable
 * properties Label, Value, Keyboard, MaxLength and IsReadOnly. ShEntry extends it with IsPassword
 * and builds its visual tree from XAML. Callers and the XAML layout set these values through
 * SetValue, bindings or attributes, and the getter-only wrappers read them back with GetValue.
 * Value is the only property here bound two-way by default, so edits flow back to the bound
 * source.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShEntry : ShEntryView
    {
        /// <summary>
        /// Must stay above IsPasswordProperty because static initializers run in text order. If it
        /// were moved below, BindableProperty.Create would receive null as the declaring type.
        /// </summary>
        private static readonly System.Type DeclaringType = typeof(ShEntry);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            "IsPassword",
            typeof(bool),
            DeclaringType,
            default(bool)
        );

        /// <summary>
        /// There is no setter, so the value arrives through SetValue, a binding or the XAML
        /// attribute. Reads return false until one of those sets it.
        /// </summary>
        public virtual bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
        }

        public ShEntry()
        {
            // Creates the child elements declared in ShEntry's XAML; until this runs, the view has
            // no content.
            InitializeComponent();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ShEntryView : ContentView
    {
        /// <summary>
        /// Values arrive through SetValue, bindings or XAML attributes; Value also takes the inner
        /// Entry's text back.
        /// </summary>
        public virtual string Label => (string)GetValue(LabelProperty);
        public virtual string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public virtual Keyboard Keyboard => (Keyboard)GetValue(KeyboardProperty);
        public virtual int MaxLength => (int)GetValue(MaxLengthProperty);
        public virtual bool IsReadOnly => (bool)GetValue(IsReadOnlyProperty);

        /// <summary>
        /// Sets up no content of its own; ShEntry supplies a visual tree through its XAML.
        /// </summary>
        public ShEntryView()
        {
        }

        /// <summary>
        /// Declared before the property fields so it is already set when their static initializers
        /// pass it to Create.
        /// </summary>
        private static readonly Type DeclaringType = typeof(ShEntryView);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label),
                                                                                             returnType: typeof(string),
                                                                                             declaringType: DeclaringType,
                                                                                             defaultValue: default(string));
        /// <summary>
        /// Because the default mode is TwoWay, a binding such as Value="{Binding Name}" writes
        /// edits back to Name without Mode being given.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value),
                                                                                           returnType: typeof(string),
                                                                                           declaringType: DeclaringType,
                                                                                           defaultValue: default(string),
                                                                                           defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Defaults to Keyboard.Default rather than null, so the getter returns a usable keyboard
        /// when none is set.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard),
                                                                                             returnType: typeof(Keyboard),
                                                                                             declaringType: DeclaringType,
                                                                                             defaultValue: Keyboard.Default);
        /// <summary>
        /// MaxLength reads 32767 until a value is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength),
                                                                                              returnType: typeof(int),
                                                                                              declaringType: DeclaringType,
                                                                                              defaultValue: 32767);
        /// <summary>
        /// IsReadOnly reads false until a value is set.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly),
                                                                                               returnType: typeof(bool),
                                                                                               declaringType: DeclaringType,
                                                                                               defaultValue: false);
    }
}
