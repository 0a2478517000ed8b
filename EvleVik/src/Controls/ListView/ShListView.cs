/*
 * Wraps the Forms list view with fixed layout defaults and re-raises its ItemSelected event as
 * SelectedItemChanged, which passes on only the selected item in a ShSelectedItemChangedEventArgs.
 */
using System;
using Xamarin.Forms;

namespace EvleVik.Controls.ListView
{
    public class ShListView : Xamarin.Forms.ListView
    {
        private static readonly Type DeclaringType = typeof(ShListView);

        public virtual event EventHandler<ShSelectedItemChangedEventArgs> SelectedItemChanged;

        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(
            nameof(EmptyView),
            typeof(string),
            DeclaringType,
            default);

        public virtual string EmptyView => GetValue(EmptyViewProperty) as string;

        public ShListView()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            SeparatorVisibility = SeparatorVisibility.None;
            // With -1 no fixed height is set, so with HasUnevenRows each row takes its content's
            // height.
            RowHeight = -1;
            HasUnevenRows = true;
            SeparatorColor = Xamarin.Forms.Color.Black;
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            SetValue(AutomationProperties.NameProperty, "");
            ItemSelected += (sender, args) =>
            {
                // The item is passed on unchanged, so handlers see whatever the base event
                // reports, including null.
                SelectedItemChanged?.Invoke(sender, new ShSelectedItemChangedEventArgs(args.SelectedItem));
            };
        }
    }
}
