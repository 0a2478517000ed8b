using System;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Features.LightRail.Demo.ViewModels;
using SH.Shared.Transit;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextArrivalCell : ContentView
    {
        private static readonly Type DeclaringType = typeof(NextArrivalCell);

        /// <summary>
        /// The binding mode is TwoWay even though the property is read-only.
        /// </summary>
        public static readonly BindableProperty NextArrivalProperty =
            BindableProperty.Create("NextArrival", typeof(NextArrivalDto), DeclaringType, defaultBindingMode: BindingMode.TwoWay);
        
        public virtual NextArrivalDto NextArrival => (NextArrivalDto) this.GetValue(NextArrivalProperty);
        
        /// <summary>
        /// There is no long-press command here, so pressing only shows the shared debug highlight
        /// colour.
        /// </summary>
        public NextArrivalCell()
        {
            InitializeComponent();
        }
    }
}
