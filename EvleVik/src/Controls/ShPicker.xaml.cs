/*
 * Wraps an inner Picker named PickerCtrl in a reusable view and exposes its label, title, item
 * list and selection as bindable properties. The constructor loads the XAML and sets items to
 * display by their "Key" property. OnPropertyChanged then copies each new ItemsSource value into
 * the inner picker.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShPicker : ContentView
    {
        /// <summary>
        /// Binding property that represents the label of the picker.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create("Label", typeof(string), typeof(ShPicker), string.Empty,
            BindingMode.OneWay, null, null, null, null, null);

        /// <summary>
        /// Read-only from C#, so the value arrives through a binding or XAML setting LabelProperty.
        /// </summary>
        public virtual string Label
        {
            get { return (string)GetValue(LabelProperty); }
        }

        /// <summary>
        /// Binding property that represents the title of the picker.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(ShPicker), string.Empty,
            BindingMode.OneWay, null, null, null, null, null);

        public virtual string Title
        {
            get { return (string)GetValue(TitleProperty); }
        }

        /// <summary>
        /// Binding property that represents the items source of the picker.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(ShPicker), null,
            BindingMode.Default, null, null, null, null, null);

        public virtual IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
        }

        /// <summary>
        /// Binding property that represents the selected item of the picker.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(object), typeof(ShPicker), null,
            BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The two-way default mode sends selection changes back to the bound source.
        /// </summary>
        public virtual object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// A non-empty Title wins, then a non-empty Label, else the empty string. For example, an
        /// empty Title with Label "City" gives "City".
        /// </summary>
        public virtual string AccessibilityName =>
            string.IsNullOrEmpty(Title) ? string.IsNullOrEmpty(Label) ? string.Empty : Label : Title;

        public ShPicker()
        {
            InitializeComponent();
            // Each item must expose a Key property, such as a KeyValuePair, or the picker shows no
            // text for it.
            PickerCtrl.ItemDisplayBinding = new Binding("Key");
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The == true check skips a null propertyName and keeps the inner picker in step with
            // every new list assigned.
            if (propertyName?.Equals("ItemsSource") == true)
                PickerCtrl.ItemsSource = ItemsSource;
        }
    }
}
