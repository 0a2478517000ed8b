using System.Windows.Input;
using EvleVik.Helpers;
using EvleVik.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Views.Common {
   [XamlCompilation(XamlCompilationOptions.Compile)]  
   public partial class LightRailRouteView : ContentView {
      private static readonly System.Type DeclaringType = typeof(LightRailRouteView);
      /// <summary>
      /// No setter here, so hosts supply this through a binding or SetValue on RouteNameProperty.
      /// No change callback is needed because the label reads it through its own x:Reference
      /// binding.
      /// </summary>
      public static readonly BindableProperty RouteNameProperty = BindableProperty.Create ("RouteName", typeof(string), DeclaringType, propertyChanged: null);
      public virtual string RouteName {
         get { return (string)GetValue(RouteNameProperty); }
      }
      /// <summary>
      /// When this is null, the bound button has no command to run on tap.
      /// </summary>
      public static readonly BindableProperty ChangeLineDirectionCommandProperty = BindableProperty.Create ("ChangeLineDirectionCommand", typeof (ICommand), DeclaringType, propertyChanged: null);
      public virtual ICommand ChangeLineDirectionCommand {
         get { return (ICommand)GetValue(ChangeLineDirectionCommandProperty); }
      }

      public LightRailRouteView () {
         InitializeComponent();
      }
   }
}
