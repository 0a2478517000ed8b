using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class AppStyles : ResourceDictionary {
    /// <summary>
    /// Code-behind for a XAML dictionary; the merged colour and font sets come in here.
    /// </summary>
    public AppStyles () {
      // Loads the XAML, whose styles look up colour resources from the merged sets.
      InitializeComponent ();
    }
  }
}
