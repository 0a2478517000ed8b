/*
 * Compiled-XAML content view exposing an accessibility flag, a busy flag and a refresh command as
 * bindable properties; the CLR properties only read stored values, so values arrive through
 * SetValue or bindings.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShRefreshButton : ContentView
    {
        /// <summary>
        /// Owner type shared by each BindableProperty.Create call below.
        /// </summary>
        private static readonly Type DeclaringType = typeof(ShRefreshButton);

        /// <summary>
        /// Defaults are true for accessibility, false for busy and null for the command; OneWay
        /// binding only carries source values into this view.
        /// </summary>
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.Create(nameof(IsInAccessibleTree), typeof(bool), DeclaringType, true, BindingMode.OneWay);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), DeclaringType, false, BindingMode.OneWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), DeclaringType, null, BindingMode.OneWay);

        public virtual bool IsInAccessibleTree => (bool)GetValue(IsInAccessibleTreeProperty);

        public virtual bool IsBusy => (bool)GetValue(IsBusyProperty);

        public virtual ICommand RefreshCommand => (ICommand)GetValue(RefreshCommandProperty);

        public ShRefreshButton() => InitializeComponent();
    }
}
