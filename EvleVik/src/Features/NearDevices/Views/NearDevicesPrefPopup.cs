/*
 * Declares a popup page on the Rg.Plugins.Popup PopupPage base that builds its content when
 * constructed.
 */
namespace EvleVik.Features.NearDevices.Views {
    
    
    /// <summary>
    /// NearDevicesPrefPopup
    /// </summary>
    public partial class NearDevicesPrefPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public NearDevicesPrefPopup() {
            // Runs first so the page's content exists before anything shows the popup.
            InitializeComponent();
        }
    }
}
