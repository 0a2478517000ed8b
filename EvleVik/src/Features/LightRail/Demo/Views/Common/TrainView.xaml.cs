using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainView : ContentView
    {
        /// <summary>
        /// Owner type shared by both bindable properties below.
        /// </summary>
        private static readonly Type DeclaringType = typeof(TrainView);

        /// <summary>
        /// Holds the train whose TrainId and NextStation the XAML binds through this view; while
        /// null, both lines show an empty string.
        /// </summary>
        public static readonly BindableProperty TrainInfoProperty = BindableProperty.Create(
            nameof(TrainInfo),
            typeof(Models.TrainInfo),
            DeclaringType,
            default(Models.TrainInfo));

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            nameof(Description),
            typeof(string),
            DeclaringType,
            default(string));

        /// <summary>
        /// No setter, so code can't assign this; callers set it through TrainInfoProperty, such as
        /// a XAML binding.
        /// </summary>
        public virtual Models.TrainInfo TrainInfo
            => (Models.TrainInfo)GetValue(TrainInfoProperty);

        public virtual string Description
            => (string)GetValue(DescriptionProperty);

        public TrainView()
        {
            InitializeComponent();
        }
    }
}
