using System;
using Xamarin.Forms;
using Prism.Behaviors;
using Prism.Common;
using Prism.Navigation;

namespace EvleVik.Behaviors
{   
    public class TabbedPageNavigationBehavior : BehaviorBase<TabbedPage>
    {
        private Xamarin.Forms.Page _currentPage;

        protected override void OnAttachedTo(TabbedPage bindable)
        {
            bindable.CurrentPageChanged += OnCurrentPageChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(TabbedPage bindable)
        {
            bindable.CurrentPageChanged -= OnCurrentPageChanged;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Forwards tab switches to Prism's navigated-from and navigated-to hooks. The first change
        /// only records the page, because there is no previous page to leave.
        /// </summary>
        void OnCurrentPageChanged(object sender, EventArgs e)
        {
            var currentPage = AssociatedObject.CurrentPage;
            
            if (_currentPage != null)
            {
                // Both pages receive the same parameters instance.
                var parameters = new NavigationParameters();
                PageUtilities.OnNavigatedFrom(_currentPage, parameters);
                PageUtilities.OnNavigatedTo(currentPage, parameters);
            }

            _currentPage = currentPage;
        }
    }
}
