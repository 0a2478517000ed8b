using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.Stations.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminCell : BaseCell
    {

        /// <summary>
        /// ctor
        /// </summary>
        public AdminCell() => this.InitializeComponent();

    }

}
