using Xamarin.Forms;

namespace EvleVik.Helpers
{
    /// <summary>
    /// XAML shorthands that pass their value on to AutomationProperties.
    /// </summary>
    public static class AccessibilityProperties
    {
        /// <summary>
        /// propertyChanged runs only when the value changes, so the default true is never
        /// forwarded. Only false, or a later return to true, reaches AutomationProperties, which
        /// stores it as a bool?.
        /// </summary>
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached(
            "IsInAccessibleTree", typeof(bool), typeof(AccessibilityProperties), true,
            propertyChanged: (bindable, oldValue, newValue) =>
                bindable.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)(bool)newValue));

        /// <summary>
        /// Setting null on a view that has no name is no change, so nothing is forwarded.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.CreateAttached(
            "Name", typeof(string), typeof(AccessibilityProperties), null,
            propertyChanged: (bindable, oldValue, newValue) =>
                bindable.SetValue(AutomationProperties.NameProperty, (string)newValue));

        public static bool GetIsInAccessibleTree(BindableObject view) => (bool)view.GetValue(IsInAccessibleTreeProperty);

        public static void SetIsInAccessibleTree(BindableObject view, bool value) => view.SetValue(IsInAccessibleTreeProperty, value);

        public static string GetName(BindableObject view) => (string)view.GetValue(NameProperty);

        public static void SetName(BindableObject view, string value) => view.SetValue(NameProperty, value);
    }
}
