/*
 * A list cell that runs a bindable ActivateCommand, passing its view model, whenever it becomes
 * the selected item.
 */
using System.Windows.Input;
using Plugin.BluetoothLE;
using EvleVik.BLE;
using EvleVik.BLE.Devices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.NearDevices.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserCell
    {
        public static readonly BindableProperty ActivateCommandProperty = BindableProperty.Create(
            "ActivateCommand",
            typeof(ICommand),
            typeof(AdminCell));

        public virtual ICommand? ActivateCommand => (ICommand?) GetValue(ActivateCommandProperty);

        public UserCell()
        {
            InitializeComponent();
        }

        protected override void SelectedItemChanged()
        {
            base.SelectedItemChanged();

            // Fires only when this cell is selected; if no command is bound, nothing runs.
            if (IsSelectedItem) ActivateCommand?.Execute(ViewModel!);
        }
    }
}
