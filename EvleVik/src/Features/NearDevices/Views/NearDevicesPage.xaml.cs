using System.Collections.Specialized;
using EvleVik.Features.NearDevices.ViewModels;
using EvleVik.Helpers;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.NearDevices.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearDevicesPage
    {
        /// <summary>
        /// A null ViewModel makes the lifted comparison false, so the list counts as empty.
        /// </summary>
        public virtual bool ListIsNotEmpty => ViewModel?.Scanner.Devices.Count > 0;

        public virtual bool ListIsNullOrEmpty => !ListIsNotEmpty;

        public NearDevicesPage()
        {
            InitializeComponent();

            // Non-administrators never get the tools icon.
            if (Models.Account.Instance.IsAdministrator)
                ToolsFAIcon = FontAwesome.FACog;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel == null)
                return;

            // The XAML binds to these computed properties, so both must be re-raised whenever the
            // device collection changes.
            ViewModel.Scanner.Devices.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) => {
                OnPropertyChanged(nameof(ListIsNotEmpty));
                OnPropertyChanged(nameof(ListIsNullOrEmpty));
            };
        }
    }
}
