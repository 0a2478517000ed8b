namespace EvleVik.Features.LightRail.Demo.Views.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LightRailStyles: ResourceDictionary
{
    public LightRailStyles()
    {
        // Loading fails unless FrameListViewCellStyle and font sizes resolve from outer resources.
        InitializeComponent();
    }
}
