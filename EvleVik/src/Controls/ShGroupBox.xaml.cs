/*
 * A content view that displays a group box: its XAML lays out the box, and any view assigned to
 * the GroupBoxContent bindable property is appended to GroupBoxStackLayout when that property
 * changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShGroupBox : ContentView
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ShGroupBox), default(string), BindingMode.OneWay);
        public static readonly BindableProperty GroupBoxContentProperty = BindableProperty.Create(nameof(GroupBoxContent), typeof(View), typeof(ShGroupBox), default(View), BindingMode.OneWay);

        public virtual string Label => (string)GetValue(LabelProperty);
        public virtual View GroupBoxContent => (View)GetValue(GroupBoxContentProperty);

        public ShGroupBox()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The check matches by property name, so each change to GroupBoxContent appends the
            // new view, and views added earlier stay in the layout.
            if (string.Equals(propertyName, nameof(GroupBoxContent)))
            {
                GroupBoxStackLayout.Children.Add(GroupBoxContent);
            }
        }
    }
}
