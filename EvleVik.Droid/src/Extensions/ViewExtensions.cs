/*
 * Extension methods that apply optional accessibility settings to an Android view, leaving the
 * view unchanged when no value is supplied.
 */
using Android.Views;

namespace EvleVik.Droid.Extensions
{
    public static class ViewExtensions
    {
        public static void SetIsAccessibilityElement(this View control, bool? isInAccessibleTree)
        {
            if (!isInAccessibleTree.HasValue)
            {
                return;
            }

            // Focusability doubles as the switch: when false, the description is cleared and the
            // view is hidden from accessibility services; when true, Android decides through Auto.
            control.Focusable = isInAccessibleTree.Value;

            if (!control.Focusable)
            {
                control.ContentDescription = null;
                control.ImportantForAccessibility = ImportantForAccessibility.No;
            }
            else
            {
                control.ImportantForAccessibility = ImportantForAccessibility.Auto;
            }
        }

        public static void SetAccessibilityText(this View control, string accessibilityText)
        {
            if (string.IsNullOrWhiteSpace(accessibilityText))
            {
                return;
            }

            control.ContentDescription = accessibilityText;
        }

    }
}
