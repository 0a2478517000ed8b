using Prism.Mvvm;
using EvleVik.Features.Cluster.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Cluster.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClusterPage : BaseContentPage<ClusterViewModel>
	{
		/// <summary>
		/// Everything lives in the XAML: the view model is wired up by Prism's ViewModelLocator.
		/// </summary>
		public ClusterPage()
		{
			// Loads the compiled XAML, so the template's references to Me resolve.
			InitializeComponent();
		}
	}
}
