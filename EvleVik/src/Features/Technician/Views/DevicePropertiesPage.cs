using System.Runtime.CompilerServices;
using EvleVik.BLE.Utils;
using EvleVik.Controls;
using EvleVik.Features.Technician.ViewModels;
using EvleVik.Features.Technician.Views.Common;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.Services;
using EvleVik.Views.BaseViews;
using SH.Shared.Dto;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePropertiesPage : BaseContentPage<DevicePropertiesViewModel>
    {
        /// <summary>
        /// Code-behind for the device properties form; the view model is attached by Prism's
        /// ViewModelLocator, and every field and command binds to it in the XAML.
        /// </summary>
        public DevicePropertiesPage()
        {
            InitializeComponent();
            // Shows a back arrow as this page's navigation icon.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
        }
    }
}
