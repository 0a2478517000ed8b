using System.Windows.Input;
using Xamarin.Forms;

namespace EvleVik.Effects
{
    /// <summary>
    /// Marks a view for long presses; the platform effect "EvleVik.LongPressedEffect" runs the
    /// attached Command with the attached CommandParameter.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public const string EffectId = "EvleVik.LongPressedEffect";

        public LongPressedEffect() : base(EffectId)
        {
        }

        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

        /// <summary>
        /// What a platform effect calls on a long press: runs the view's Command when it can
        /// execute. Returns whether it ran.
        /// </summary>
        public static bool Execute(BindableObject view)
        {
            var command = GetCommand(view);
            var parameter = GetCommandParameter(view);
            if (command == null || !command.CanExecute(parameter))
                return false;

            command.Execute(parameter);
            return true;
        }
    }
}
