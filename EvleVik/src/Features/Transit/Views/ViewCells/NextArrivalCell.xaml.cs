/*
 * List view cell for NextArrivalDto items, with its layout declared in XAML that is compiled at
 * build time.
 */
using System.Runtime.CompilerServices;
using EvleVik.Converters;
using SH.Shared.Transit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.ViewCells {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextArrivalCell : EvleVik.Views.BaseViews.BaseListViewCell<NextArrivalDto> {

        // -----------------
        // Constructors
        // -----------------

        public NextArrivalCell() {
            // Builds the XAML-declared elements; anything referring to named elements must run
            // after this call.
            InitializeComponent();
        }

    }

}
