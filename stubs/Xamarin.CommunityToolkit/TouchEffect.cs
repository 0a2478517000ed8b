// Stand-in for Xamarin.CommunityToolkit's TouchEffect: the attached touch commands and colours of a view.
// There is no touch here; the text screen taps or long-presses a view through Tap and LongPress.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class TouchEffect
    {
        public static readonly BindableProperty CommandProperty = Attached<ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = Attached<object>("CommandParameter");
        public static readonly BindableProperty LongPressCommandProperty = Attached<ICommand>("LongPressCommand");
        public static readonly BindableProperty LongPressCommandParameterProperty = Attached<object>("LongPressCommandParameter");
        /// <summary>
        /// LongPressDuration and PressedBackgroundColor are stored but never used in this stub,
        /// whereas the toolkit waits this many milliseconds before a long press and shows the
        /// pressed colour while the view is touched.
        /// </summary>
        public static readonly BindableProperty LongPressDurationProperty = Attached("LongPressDuration", 500);
        public static readonly BindableProperty PressedBackgroundColorProperty = Attached("PressedBackgroundColor", Color.Default);
        public static readonly BindableProperty NormalBackgroundColorProperty = Attached("NormalBackgroundColor", Color.Default,
            (b, _, v) => { if (b is VisualElement e && (Color)v != Color.Default) e.BackgroundColor = (Color)v; });

        static BindableProperty Attached<T>(string name, T defaultValue = default, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.CreateAttached(name, typeof(T), typeof(TouchEffect), defaultValue, propertyChanged: changed);

        public static ICommand GetCommand(BindableObject b) => (ICommand)b.GetValue(CommandProperty);
        public static void SetCommand(BindableObject b, ICommand value) => b.SetValue(CommandProperty, value);
        public static object GetCommandParameter(BindableObject b) => b.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject b, object value) => b.SetValue(CommandParameterProperty, value);
        public static ICommand GetLongPressCommand(BindableObject b) => (ICommand)b.GetValue(LongPressCommandProperty);
        public static void SetLongPressCommand(BindableObject b, ICommand value) => b.SetValue(LongPressCommandProperty, value);
        public static object GetLongPressCommandParameter(BindableObject b) => b.GetValue(LongPressCommandParameterProperty);
        public static void SetLongPressCommandParameter(BindableObject b, object value) => b.SetValue(LongPressCommandParameterProperty, value);
        public static int GetLongPressDuration(BindableObject b) => (int)b.GetValue(LongPressDurationProperty);
        public static void SetLongPressDuration(BindableObject b, int value) => b.SetValue(LongPressDurationProperty, value);
        public static Color GetPressedBackgroundColor(BindableObject b) => (Color)b.GetValue(PressedBackgroundColorProperty);
        public static void SetPressedBackgroundColor(BindableObject b, Color value) => b.SetValue(PressedBackgroundColorProperty, value);
        public static Color GetNormalBackgroundColor(BindableObject b) => (Color)b.GetValue(NormalBackgroundColorProperty);
        public static void SetNormalBackgroundColor(BindableObject b, Color value) => b.SetValue(NormalBackgroundColorProperty, value);

        /// <summary>True when the view reacts to a tap or a long press.</summary>
        public static bool IsTouchable(BindableObject b) => GetCommand(b) != null || GetLongPressCommand(b) != null;

        /// <summary>A tap: runs Command with CommandParameter when it can execute; false when nothing ran.</summary>
        public static bool Tap(BindableObject b) => Run(GetCommand(b), GetCommandParameter(b));

        /// <summary>A long press: runs LongPressCommand, or Command when the view has no long-press command.</summary>
        public static bool LongPress(BindableObject b) => GetLongPressCommand(b) is ICommand c
            ? Run(c, GetLongPressCommandParameter(b))
            : Tap(b);

        static bool Run(ICommand command, object parameter)
        {
            if (command == null || !command.CanExecute(parameter)) return false;
            command.Execute(parameter);
            return true;
        }
    }
}
