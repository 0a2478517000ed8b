/*
 * Builds a zero-spacing placeholder whose form depends on the platform. On Android it is hidden.
 * On iOS it is an accessible node with an empty name that holds an invisible label. Other
 * platforms get only the zeroed spacing.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfDummyAccessibilityElement : StackLayout
    {
        public XfDummyAccessibilityElement()
        {
            Margin = 0;
            Padding = 0;
            Spacing = 0;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    IsVisible = false;
                    break;
                case Device.iOS:
                {
                    SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    SetValue(AutomationProperties.NameProperty, string.Empty);

                    // Transparent micro-size text gives the layout content without showing
                    // anything.
                    var dummyElement = new Label
                    {
                        Margin = 0,
                        TextColor = Color.Transparent,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        Text = "."
                    };
                    // The label is kept out of the accessible tree, so only the outer layout is
                    // reported.
                    dummyElement.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                    dummyElement.SetValue(AutomationProperties.NameProperty, string.Empty);

                    Children.Add(dummyElement);
                    break;
                }
            }
        }
    }
}
