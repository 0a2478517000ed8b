/*
 * Gives device pages a title from the shared current device and a subtitle from the menu entry for
 * the given command. The constructor subscribes to the current device's property changes so the
 * title refreshes; Destroy must run to unsubscribe, otherwise the shared device keeps this view
 * model alive.
 */
using System;
using System.ComponentModel;

using Prism.Services;
using Prism.Navigation;

using EvleVik.Models;
using EvleVik.Helpers.NuGet;

namespace EvleVik.ViewModels.BaseViewModels
{
    public class DeviceBaseViewModel : ShBaseViewModel
    {
        public override string Title
        {
            get
            {
                // Any exception while reading the device is logged and replaced by DefaultTitle,
                // so the title getter never throws.
                try
                {
                    return DeviceViewTitle;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{GetType().Name}:Title: {e}");
                    return DefaultTitle;
                }
            }
        }

        protected virtual string DeviceViewTitle
        {
            get
            {
                // A whitespace-only description counts as missing: " " falls back to the
                // identifier, and an empty identifier falls back to DefaultTitle.
                if (string.IsNullOrWhiteSpace(ShDevice.Current.DeviceDto?.ShortDescription))
                {
                    if (string.IsNullOrEmpty(ShDevice.Current.Identifier))
                        return DefaultTitle;
                    else
                        return ShDevice.Current.Identifier;
                }
                return ShDevice.Current.DeviceDto.ShortDescription;
            }
        }

        protected DeviceBaseViewModel(INavigationService navigationService, IPageDialogService dialogService, DeviceMenuViewModel.CommandId commandId) : base(navigationService, dialogService)
        {
            // An unknown command yields no menu item, leaving the subtitle empty.
            SubTitle = DeviceMenuViewModel.MenuItem(commandId)?.Label ?? string.Empty;
            ShDevice.Current.PropertyChanged += OnCurrentDevicePropertyChanged;
        }

        private void OnCurrentDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only these two properties feed DeviceViewTitle, so other changes are ignored.
                case MemberNames.Identifier:
                case MemberNames.DeviceDto:
                    RaisePropertyChanged(nameof(Title));
                    break;
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            ShDevice.Current.PropertyChanged -= OnCurrentDevicePropertyChanged;
        }

    }
}
