/*
 * Chooses which of two data templates renders each bound item, switching on whether the item is a
 * BookingRequest.
 */
using SH.Shared.Transit.DriverConsole;
using Xamarin.Forms;
using EvleVik.Features.Transit.ViewModels;

namespace EvleVik.Features.Transit.Views.ViewCells
{
    public class DriverConsoleTemplateSelector : DataTemplateSelector
    {
        public virtual DataTemplate Template1 { get; set; }
        public virtual DataTemplate Template2 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other item, including null, falls through to Template2.
            return item is BookingRequest ? this.Template1 : this.Template2;
        }
    }
}
