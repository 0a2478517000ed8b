/*
 * Wrappers over Prism's INavigationService.NavigateAsync, for a route name or a Uri. Before
 * navigating, each sets the transition type of the app's main page when that page is a
 * TransitionNavigationPage. Both overloads assign TransitionType.None first, so the page gets None
 * whatever value the caller passes. Parameters, the modal flag and the animation flag go to Prism
 * unchanged.
 */
using Prism;
using Prism.Navigation;
using EvleVik.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvleVik.Extensions
{
    public static class NavigationServiceExtension
    {
        #region Methods

        public static Task NavigateAsync(this INavigationService navigationService, string name, TransitionType transitionType = TransitionType.Default,
                                         NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            transitionType = TransitionType.None;

            // A main page of any other type skips the transition setting and still navigates.
            if (PrismApplicationBase.Current.MainPage is TransitionNavigationPage transitionNavigationPage)
            {
                transitionNavigationPage.TransitionType = transitionType;
            }

            return navigationService.NavigateAsync(name, parameters, useModalNavigation, animated);
        }

        public static Task NavigateAsync(this INavigationService navigationService, Uri uri, TransitionType transitionType = TransitionType.Default,
                                         NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            transitionType = TransitionType.None;

            if (PrismApplicationBase.Current.MainPage is TransitionNavigationPage transitionNavigationPage)
            {
                transitionNavigationPage.TransitionType = transitionType;
            }

            return navigationService.NavigateAsync(uri, parameters, useModalNavigation, animated);
        }

        #endregion
    }
}
