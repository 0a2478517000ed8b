using System.ServiceModel.Syndication;
using EvleVik.Controls.ListView;
using EvleVik.Features.Rss.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;

namespace EvleVik.Features.Rss.Views
{
    public partial class RssFeedPage : BaseContentPage<RssFeedViewModel>
    {
        public RssFeedPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page hands out its first dummy accessibility element for the base page to use.
        /// </summary>
        public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        private void ListView_OnSelectedItemChanged(object sender, ShSelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SyndicationItem item)
            {
                ViewModel.SelectItemCommand.Execute(item);
            }

            // Clearing the selection after each change lets a second tap on the same entry raise
            // the event again; the null selection it triggers is ignored by the type check above.
            ListView.SelectedItem = null;
        }
    }
}
