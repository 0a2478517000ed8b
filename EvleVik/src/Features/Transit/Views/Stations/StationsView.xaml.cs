/*
 * Displays a list of nearby transit stops and turns a row selection into a command call. Three
 * bindable properties hold the stops, an empty-list message and the selection command; their CLR
 * wrappers have getters only, so values come through bindings or SetValue. The selection handler
 * runs the command, then clears the selection.
 */
using EvleVik.Controls.ListView;
using EvleVik.Features.Transit.Views.Stations.ViewCells;
using SH.Shared.Transit;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.Stations
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StationsView : ContentView
	{
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource",
            typeof(IEnumerable<GtfsNearbyStopDto>),
            typeof(StationsView));

        /// <summary>
        /// Defaults to an empty string rather than null when nothing is bound.
        /// </summary>
        public static readonly BindableProperty EmptyMessageProperty = BindableProperty.Create(
            "EmptyMessage",
            typeof(string),
            typeof(StationsView),
            string.Empty);

        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(
            "SelectItemCommand",
            typeof(ICommand),
            typeof(StationsView));

        public virtual IEnumerable<GtfsNearbyStopDto> ItemsSource
        {
            get { return (IEnumerable<GtfsNearbyStopDto>)GetValue(ItemsSourceProperty); }
        }
                
        public virtual string EmptyMessage
        {
            get { return (string)GetValue(EmptyMessageProperty); }
        }

        public virtual ICommand SelectItemCommand
        {
            get { return (ICommand)GetValue(SelectItemCommandProperty); }
        }

        public StationsView()
        {
            InitializeComponent();
        }

        private void ListView_OnSelectedItemChanged(object sender, ShSelectedItemChangedEventArgs e)
        {
            // The type pattern skips a null selection or an item of any other type.
            if (e.SelectedItem is GtfsNearbyStopDto nearbyStop)
            {
                // The command receives the stop held inside the DTO, not the DTO itself.
                SelectItemCommand.Execute(nearbyStop.Stop);
            }
            // Clearing the selection lets the same stop be picked again.
            ListView.SelectedItem = null;
        }
    }
}
