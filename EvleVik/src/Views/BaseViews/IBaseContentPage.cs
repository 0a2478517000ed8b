/*
 * Page contract with header text, navigation and tools icons with their help texts, and a view
 * model for binding.
 */
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;

namespace EvleVik.Views.BaseViews
{
    public interface IBaseContentPage
    {
        string HeaderText { get; set; }

        string NavigationFAIcon { get; set; }

        string ToolsFAIcon { get; set; }

        string NavigationHelpText { get; set; }

        string ToolsHelpText { get; set; }

        /// <summary>
        /// Read-only, unlike the settable text properties above.
        /// </summary>
        BaseViewModel BindingViewModel { get; }
    }
}
