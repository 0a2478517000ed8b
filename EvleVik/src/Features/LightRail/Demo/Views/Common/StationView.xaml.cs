using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvleVik.Features.LightRail.Demo.Models;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class StationView : ContentView
    {
        public StationView()
        {
            InitializeComponent();
        }

        private static readonly Type DeclaringType = typeof(StationView);

        /// <summary>
        /// nameof keeps the registered name equal to the property name, which the XAML binding
        /// paths rely on.
        /// </summary>
        public static readonly BindableProperty StationInfoProperty = BindableProperty.Create(nameof(StationInfo), typeof(StationInfo),
            declaringType: DeclaringType, defaultValue: null, propertyChanged: null);

        /// <summary>
        /// There is no setter, so values arrive only through StationInfoProperty; while it is null
        /// the labels show empty text.
        /// </summary>
        public virtual StationInfo StationInfo => (StationInfo)GetValue(StationInfoProperty);
    }
}
