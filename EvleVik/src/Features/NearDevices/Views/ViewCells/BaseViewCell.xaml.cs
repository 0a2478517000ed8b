/*
 * Serves as a list cell for a nearby BLE device, telling whether its bound device is the current
 * device and whether it is the page's selected item. Changes to the binding context and to the
 * current device's properties re-raise IsDeviceCurrent. Setting PageViewModel subscribes to its
 * SelectedItem changes, which raise IsSelectedItem and then call SelectedItemChanged. Setting
 * MainContent adds that view to MainContainer.
 */
using EvleVik.BLE.Devices;
using EvleVik.Features.NearDevices.ViewModels;
using EvleVik.Models;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.NearDevices.Views.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseViewCell : BaseListViewCell<IBleDevice>
	{
		//Binding Properties
		public virtual View MainContent => (View)GetValue(MainContentProperty);
		public virtual NearDevicesViewModel PageViewModel => (NearDevicesViewModel)GetValue(PageViewModelProperty);

		//Auto Properties
		public virtual bool IsDeviceCurrent => ViewModel?.Identifier
            .Equals(ShDevice.Current.Identifier) ?? false;
		/// <summary>
		/// False when there is no page view model or nothing is selected; otherwise compares the
		/// bound device's Identifier with the selected item's Identifier.
		/// </summary>
		public virtual bool IsSelectedItem => PageViewModel?.SelectedItem != null && 
			(ViewModel?.Identifier.Equals(PageViewModel.SelectedItem.Identifier) ?? false);
		

		//Binding Property Definitions
		public static readonly BindableProperty MainContentProperty =
			BindableProperty.Create(nameof(MainContent),
									typeof(View),
									typeof(BaseViewCell), null,
									BindingMode.OneWay,
									null);

		public static readonly BindableProperty PageViewModelProperty =
			BindableProperty.Create(nameof(PageViewModel),
									typeof(NearDevicesViewModel),
									typeof(BaseViewCell), null,
									BindingMode.OneWay,
									null);

		//Constructor
		public BaseViewCell()
		{
			InitializeComponent();

			ShDevice.Current.PropertyChanged += (sender, args) =>
			{
				// Fires on any property change of the current device, not just Identifier.
				OnPropertyChanged(nameof(IsDeviceCurrent));
			};
		}

        protected override void OnBindingContextChanged()
        {
			base.OnBindingContextChanged();
			OnPropertyChanged(nameof(ViewModel));
			OnPropertyChanged(nameof(IsDeviceCurrent));
		}

        protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Null names return here, before the Equals calls below would run on them.
			if (propertyName == null)
				return;

			if (propertyName.Equals(MainContentProperty.PropertyName))
			{
				// Each MainContent change appends the view to the children already in
				// MainContainer.
				MainContainer.Children.Add(MainContent);
			}
			else if (propertyName.Equals(nameof(PageViewModel)) && PageViewModel != null)
			{
				PageViewModel.PropertyChanged += (sender, args) =>
				{
					if (args.PropertyName.Equals(nameof(PageViewModel.SelectedItem)))
					{
						OnPropertyChanged(nameof(IsSelectedItem));
						SelectedItemChanged();
					}
				};
			}
		}

		/// <summary>
		/// Empty hook that subclasses override; it runs after IsSelectedItem has been raised.
		/// </summary>
		protected virtual void SelectedItemChanged()
		{

		}
	}
}
