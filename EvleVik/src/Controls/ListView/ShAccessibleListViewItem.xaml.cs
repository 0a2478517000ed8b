/*
 * A reusable list item view that loads its compiled XAML layout and exposes five bindable
 * properties: an accessible name, a selected flag, select and long-press commands, and a command
 * parameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls.ListView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShAccessibleListViewItem : ContentView
    {
        /// <summary>
        /// Owner type passed to each BindableProperty.Create call below.
        /// </summary>
        private static readonly Type DeclaringType = typeof(ShAccessibleListViewItem);

        public static readonly BindableProperty AccessibilityNameProperty =
            BindableProperty.Create(nameof(AccessibilityName), typeof(string), DeclaringType);

        /// <summary>
        /// No default is given, so Selected reads false until set, while the string, command and
        /// parameter properties read null.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(nameof(Selected), typeof(bool), DeclaringType);

        public static readonly BindableProperty SelectCommandProperty =
            BindableProperty.Create(nameof(SelectCommand), typeof(ICommand), DeclaringType);

        public static readonly BindableProperty LongPressedCommandProperty =
            BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), DeclaringType);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), DeclaringType);

        /// <summary>
        /// The wrappers have getters only, so values arrive through bindings or SetValue, and
        /// subclasses may override the getters.
        /// </summary>
        public virtual string AccessibilityName => (string) GetValue(AccessibilityNameProperty);

        public virtual bool Selected => (bool) GetValue(SelectedProperty);

        public virtual ICommand SelectCommand => (ICommand) GetValue(SelectCommandProperty);

        public virtual ICommand LongPressedCommand => (ICommand) GetValue(LongPressedCommandProperty);

        public virtual object CommandParameter => GetValue(CommandParameterProperty);

        public ShAccessibleListViewItem()
        {
            // Builds the view's content from its compiled XAML.
            InitializeComponent();
        }
    }
}
