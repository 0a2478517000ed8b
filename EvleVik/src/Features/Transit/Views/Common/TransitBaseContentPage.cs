using EvleVik.Features.Transit.ViewModels;
using EvleVik.Helpers;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.Views.Common
{
    /// <summary>
    /// Toolbar page for transit screens; adds a bus booking button only when the view model offers
    /// bus booking.
    /// </summary>
    public class TransitBaseContentPage<T> : EvleVik.Views.BaseViews.BaseContentPage<T> where T : TransitBaseViewModel
    {
        public TransitBaseContentPage()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel == null)
                return;
            // No button and no handler when booking is unavailable, so the icon never updates on
            // such pages.
            if (!ViewModel.IsBusBookingAvailable)
                return;

            ToolbarItem toolbarItem = new ToolbarItem()
            {
                IconImageSource = TransitToolbarItemImageSource(),
                Command = ViewModel.BookingCommand
            };

            ToolbarItems.Add(toolbarItem);

            // Rebuilds the icon on every booking request change; posting to the main thread keeps
            // the toolbar update on the UI thread.
            ViewModel.PropertyChanged += (sender, args) => 
            {
                //Handles update after we get out of the page. Xamarin Bug
                //https://github.com/xamarin/Xamarin.Forms/issues/9793
                if (args.PropertyName.Equals(nameof(ViewModel.CurrBookingRequest)))
                {
                    Device.BeginInvokeOnMainThread(() => toolbarItem.IconImageSource = TransitToolbarItemImageSource());
               }
            };
        }

        private FontImageSource TransitToolbarItemImageSource()
        {
            FontImageSource source = ToolbarItemImageSource(FontAwesome.FABus);
            var color = source.Color;
            // Keeps the default icon color with no pending request and turns it green-yellow while
            // one exists.
            source.Color = ViewModel.CurrBookingRequest == null
                                ? color
                                : Color.GreenYellow;

            return source;
        }
    }
}
