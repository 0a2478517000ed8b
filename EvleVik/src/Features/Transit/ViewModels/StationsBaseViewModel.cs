using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.Home.ViewModels;
using EvleVik.Services.Common;
using SH.Shared.Transit;

namespace EvleVik.Features.Transit.ViewModels
{
    /// <summary>
    /// Base for screens that list nearby stops; picking a stop opens its next arrivals, and booking
    /// support comes from TransitBaseViewModel.
    /// </summary>
    public class StationsBaseViewModel : TransitBaseViewModel
    {
        /// <summary>
        /// Passed unchanged to the arrivals page as "ServiceReqParameter", so subclasses should set
        /// it before a stop can be picked.
        /// </summary>
        protected ServiceReq _serviceReq;
        string _emptyMessage = string.Empty;
        ICollection<GtfsNearbyStopDto> _stopCollection;

        public virtual ICollection<GtfsNearbyStopDto> StopCollection
        {
            get => _stopCollection;
            set => SetProperty(ref _stopCollection, value);
        }

        public virtual string EmptyMessage
        {
            get => _emptyMessage;
            set
            {
                if (string.Equals(_emptyMessage, value)) return;
                SetProperty(ref _emptyMessage, value);
            }
        }

        #region Commands
        readonly DelegateCommand<GtfsStopDto> _selectItemCommand;
        public virtual DelegateCommand<GtfsStopDto> SelectItemCommand => _selectItemCommand;
        #endregion


        public StationsBaseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService,
            dialogService)
        {
            Title = HomeViewModel.MyStrings.PublicTransport;
            
            // Null stops are ignored so a cleared selection doesn't navigate.
            _selectItemCommand = new DelegateCommand<GtfsStopDto>((stop) =>
                {
                    if (stop == null) return;

                    ExecuteUserCommand(stop);
                }
            );
        }

        
        /// <summary>
        /// async void because it runs from a command; a navigation exception is not caught here.
        /// </summary>
        async void ExecuteUserCommand(GtfsStopDto stop)
        {
            // Parameter keys must match what NextArrivalsPage reads; renaming either side silently
            // drops the value.
            await NavigationService.NavigateAsync("NextArrivalsPage", new NavigationParameters
            {
                { "GtfsStopParameter", stop },
                { "ServiceReqParameter", _serviceReq }
            });
        }
    }
}
