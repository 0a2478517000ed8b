using Xamarin.Forms;

namespace EvleVik.Views.BaseViews
{
    /// <summary>
    /// Base view whose accessibility name and help text are bindable. Both are read-only here and
    /// default to null until a style or subclass sets them.
    /// </summary>
    public class BaseContentView : ContentView
    {
        public static readonly BindableProperty AccessibilityNameProperty =
            BindableProperty.Create(nameof(AccessibilityName), typeof(string), typeof(BaseContentView), null);

        public virtual string AccessibilityName
        {
            get => (string)GetValue(AccessibilityNameProperty);
        }

        public static readonly BindableProperty AccessibilityHelpTextProperty =
            BindableProperty.Create(nameof(AccessibilityHelpText), typeof(string), typeof(BaseContentView), null);

        public virtual string AccessibilityHelpText
        {
            get => (string)GetValue(AccessibilityHelpTextProperty);
        }
    }
}
