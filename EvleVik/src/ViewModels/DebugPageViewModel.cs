using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Features.Home.Views;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.ViewModels.BaseViewModels;

namespace EvleVik.ViewModels;

public class DebugPageViewModel : BaseViewModel
{
    /// <summary>
    /// The picker items are built once per view model from the TextSize enum values.
    /// </summary>
    private readonly XfPickerItemsSource _textSizeValues = EnumExtension.GetPickerItemsSource<TextSize>();

    public virtual XfPickerItemsSource TextSizeValues => _textSizeValues;

    public DebugPageViewModel(INavigationService navigationService, IPageDialogService dialogService) 
        : base(navigationService, dialogService)
    {
    }

    /// <summary>
    /// Async void because it overrides a void hook; an exception thrown after the first await is
    /// not returned to any caller.
    /// </summary>
    protected override async void OnExecuteNavigationCommand()
    {
        await NavigationService.NavigateAsync(nameof(HomePage));
    }
}
