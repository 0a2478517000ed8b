using System;
using System.Collections.ObjectModel;

using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using EvleVik.Helpers.NuGet;

namespace EvleVik.ViewModels.BaseViewModels
{
    /// <summary>
    /// Bindable base holding debug text, sample colours and test commands shared by every view
    /// model.
    /// </summary>
    public class DebugViewModel : BindableBase
    {
#pragma warning disable IDE1006 // Naming Styles
        string _debugText;
        readonly DelegateCommand<object> debugCommand;
        readonly DelegateCommand emptyCommand;
        readonly ObservableCollection<string> debugCollection;
#pragma warning restore IDE1006 // Naming Styles

        public virtual DelegateCommand<object> DebugCommand => debugCommand;
		public virtual DelegateCommand EmptyCommand => emptyCommand;

		public virtual string DebugText
        {
            get => _debugText;
            set 
            {
                if (string.Equals(_debugText, value))
                    return;
                SetProperty(ref _debugText, value);
            }
        }

        public virtual ObservableCollection<string> DebugCollection => debugCollection;

        public DebugViewModel()
        {
            _debugText = "Debug";
            debugCollection = new ObservableCollection<string>()
            {
                "red",
                "green",
                "blue"
            };
            debugCommand = new DelegateCommand<object>(OnExecuteDebugCommand);
            // A command that does nothing, for bindings that need a command.
            emptyCommand = new DelegateCommand(() => { });
        }

        /// <summary>
        /// Shows the command parameter's text in an alert, or "Debug Message" when the parameter is
        /// null. It is async void, so exceptions raised after the await are not returned to the
        /// command.
        /// </summary>
        protected virtual async void OnExecuteDebugCommand(object commandParameter)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Debug", commandParameter?.ToString() ?? "Debug Message", "OK");
        }
    }
}
