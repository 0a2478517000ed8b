using System;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageHeader : BaseContentView
    {
        private static readonly Type DeclaringType = typeof(PageHeader);

        /// <summary>
        /// The registered names must stay "Title" and "LoadingError", because the XAML binds to
        /// these paths through x:Reference Me.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), DeclaringType, null, BindingMode.OneWay);
        public static readonly BindableProperty LoadingErrorProperty = BindableProperty.Create("LoadingError", typeof(bool), DeclaringType, null, BindingMode.OneWay);

        /// <summary>
        /// There is no setter, so values arrive only through bindings on the properties or through
        /// SetValue.
        /// </summary>
        public virtual string Title => (string)GetValue(TitleProperty);

        public virtual bool LoadingError => (bool)GetValue(LoadingErrorProperty);

        public PageHeader()
        {
            InitializeComponent();
        }
    }
}
