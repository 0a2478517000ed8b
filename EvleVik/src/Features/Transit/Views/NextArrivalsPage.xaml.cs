/*
 * Code-behind for the next-arrivals page: the constructor builds the XAML, gives the navigation
 * button a back-arrow icon and matching help text, and the page supplies the base page's
 * accessibility element.
 */
using Prism.Mvvm;
using EvleVik.Features.Transit.ViewModels;
using EvleVik.Features.Transit.Views.ViewCells;
using EvleVik.Views;
using EvleVik.Views.BaseViews;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.Views
{
    public partial class NextArrivalsPage : Common.TransitBaseContentPage<NextArrivalsViewModel>
    {
        #region - Overrides -
        public NextArrivalsPage()
        {
            InitializeComponent();

            NavigationFAIcon = Helpers.FontAwesome.FAArrowLeft;
            NavigationHelpText = NextArrivalsViewModel.MyStrings.Back;
        }

        /// <summary>
        /// Read on each access, so it returns whatever FirstDummyAccessibilityElement holds at that
        /// moment.
        /// </summary>
        public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;
        #endregion
    }
}
