/*
 * A list cell whose layout comes from compiled XAML. It exposes a bindable command that XAML can
 * bind to and a technician settings object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvleVik.ViewModels;
using EvleVik.BLE.Utils;
using EvleVik.Controls;
using EvleVik.Helpers;

namespace EvleVik.Features.NearDevices.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminCell : BaseViewCell
    {
        /// <summary>
        /// The default is null and binding is one way. Because the property has no setter in code,
        /// its value arrives only through a binding or SetValue.
        /// </summary>
        public static readonly BindableProperty TryMeCommandProperty= BindableProperty.Create(
            nameof(TryMeCommand),
            typeof(System.Windows.Input.ICommand),
            typeof(AdminCell),
            null,
            BindingMode.OneWay);

        public AdminCell()
        {
            InitializeComponent();
        }

        public virtual System.Windows.Input.ICommand TryMeCommand
        {
            get
            {
                // Returns null until a binding or SetValue supplies a command.
                return (System.Windows.Input.ICommand)this.GetValue(TryMeCommandProperty);
            }
        }

        public virtual Features.Settings.Models.SettingsForTechnician SettingsForTechnician
        {
            get
            {
                // Reads the static Instance on every get and keeps no copy in the cell.
                return Features.Settings.Models.SettingsForTechnician.Instance;
            }
        }
    }
}
