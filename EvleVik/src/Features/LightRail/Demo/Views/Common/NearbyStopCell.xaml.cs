using System;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using SH.Shared.Transit;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyStopCell : ContentView
    {
        private static readonly Type DeclaringType = typeof(NearbyStopCell);

        public static readonly BindableProperty NearbyStopProperty =
            BindableProperty.Create(
                "NearbyStop", 
                typeof(GtfsNearbyStopDto), 
                DeclaringType,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(
                "LongPressCommand",
                typeof(ICommand),
                DeclaringType,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// This is a direct cast of BindingContext, so any other context type throws
        /// InvalidCastException.
        /// </summary>
        public virtual GtfsNearbyStopDto ViewModel => (GtfsNearbyStopDto) this.BindingContext;
        
        /// <summary>
        /// This has no setter and is not used by the command, so it is only filled through binding.
        /// </summary>
        public virtual GtfsNearbyStopDto NearbyStop => (GtfsNearbyStopDto) this.GetValue(NearbyStopProperty);
        public virtual ICommand LongPressCommand
        {
            get => (ICommand) this.GetValue(LongPressCommandProperty);
            set => this.SetValue(LongPressCommandProperty, value);
        }
        
        public NearbyStopCell()
        {
            InitializeComponent();
            // The XAML binds the long press to this property by the name "Me", so the command must
            // be set here after InitializeComponent. If a binding replaces it later, the map no
            // longer opens.
            LongPressCommand = new DelegateCommand(async () =>
            {
                // This reads BindingContext at press time, not NearbyStop. A long press with no
                // GtfsNearbyStopDto context throws inside the async command.
                await MapHelper.Open(ViewModel.Stop.StopName, new Location(ViewModel.Stop.Latitude, ViewModel.Stop.Longitude));
            });
        }
    }
}
