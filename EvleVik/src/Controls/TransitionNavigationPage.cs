/*
 * Extends the navigation page with a TransitionType bindable property that defaults to
 * TransitionType.Default. The value can be set or bound like any bindable property and read back
 * through the typed wrapper.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    /// <summary>
    /// Navigation page with a bindable TransitionType.
    /// </summary>
    public class TransitionNavigationPage : NavigationPage
    {
        public TransitionNavigationPage()
        {
        }

        public TransitionNavigationPage(Page root) : base(root)
        {
        }

        /// <summary>
        /// Registered under the name TransitionType, and the wrapper below reads and writes through
        /// this key.
        /// </summary>
        public static readonly BindableProperty TransitionTypeProperty = BindableProperty.Create(
            "TransitionType",
            typeof(TransitionType),
            typeof(TransitionNavigationPage),
            TransitionType.Default);

        public virtual TransitionType TransitionType
        {
            get => (TransitionType) GetValue(TransitionTypeProperty);
            set => SetValue(TransitionTypeProperty, value);
        }
    }
}
