using DryIoc;
using Prism.Mvvm;
using Prism.Services;
using EvleVik.Features.Technician.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.Views
{
	public partial class PoiPropertiesPage : BaseContentPage<PoiPropertiesViewModel>
	{
		/// <summary>
		/// Code-behind only sets the back icon; fields, button and busy overlay are bound to
		/// PoiPropertiesViewModel in XAML.
		/// </summary>
		public PoiPropertiesPage()
		{
			InitializeComponent();
			this.NavigationFAIcon = FontAwesome.FAArrowLeft;
		}
	}
}
