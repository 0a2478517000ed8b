using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Xml;
using Prism.Commands;
using EvleVik.Features.Rss.Models;
using EvleVik.Helpers;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Device = Xamarin.Forms.Device;

namespace EvleVik.Features.Rss.ViewModels
{
    public class RssFeedViewModel : ShBaseViewModel
    {
        private List<SyndicationItem> _items;
        private readonly DelegateCommand _refreshCommand;
        private readonly DelegateCommand<SyndicationItem> _selectItemCommand;
        private readonly DelegateCommand _selectChannelCommand;

        public virtual List<SyndicationItem> Items { get => _items; private set => SetProperty(ref _items, value); }
        public virtual DelegateCommand RefreshCommand => _refreshCommand;
        public virtual DelegateCommand<SyndicationItem> SelectItemCommand => _selectItemCommand;
        public virtual DelegateCommand SelectChannelCommand => _selectChannelCommand;

        public RssFeedViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Starts with one placeholder item with an empty summary, so Items is never empty
            // before the first load.
            _items = new List<SyndicationItem>
            {
                new SyndicationItem
                {
                    Summary = new TextSyndicationContent("")
                }
            };

            Title = MyStrings.Title;

            IsActiveChanged += OnceOnActiveChanged;

            // Reloads the last feed that loaded without error, and stays disabled while IsBusy is
            // set.
            _refreshCommand = new DelegateCommand(async () =>
                    {
                        await RefreshAsync(_feed);
                    })
                    .ObservesCanExecute(() => IsNotBusy);

            _selectItemCommand = new DelegateCommand<SyndicationItem>(async (item) =>
            {
                if (item != null)
                {
                    // The keys match the property names that RssPostViewModel.AutoInitialize
                    // reads, and the full list lets the post page step between items.
                    var parameters = new NavigationParameters
                    {
                        { "ItemsParameter", Items },
                        { "PostParameter", item }
                    };

                    await NavigationService.NavigateAsync("RssPostPage", parameters);
                }
            });

            _selectChannelCommand = new DelegateCommand(async () =>
            {
                List<IActionSheetButton> buttons = new List<IActionSheetButton>();

                foreach (var feed in RssFeeds.Feeds)
                {
                    // Each button captures its own feed and calls RefreshAsync directly, so it
                    // does not go through RefreshCommand's can-execute check.
                    var button = ActionSheetButton.CreateButton(feed.Title, () => RefreshAsync(feed));
                    buttons.Add(button);
                }

                await DisplayActionSheetAsync("Select Channel", buttons.ToArray());
            });
        }

        private void OnceOnActiveChanged(object sender, EventArgs eventArgs)
        {
            // Deactivation is ignored, and the handler unsubscribes on the first activation, so
            // the initial load runs once.
            if (IsActive == false)
                return;
            IsActiveChanged -= OnceOnActiveChanged;

            try
            {
                RefreshCommand.Execute();
            }
            catch (Exception ex)
            {
                ToastService.LongAlert(ex.ToString(), false);
            }
        }

        private Task RefreshAsync(RssFeed feed)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    IsBusy = true;
                    using (var reader = XmlReader.Create(feed.Url))
                    {
                        // Sorted newest first by clock time without the offset: 10:00 +03:00 ranks
                        // above 09:00 +00:00, though it is the earlier instant. Undated items sort
                        // last.
                        var items = SyndicationFeed.Load(reader)
                            .Items.OrderByDescending(item => item.PublishDate.DateTime)
                            .ToList();

                        Items = new List<SyndicationItem>();
                        Items = items;

                        Title = feed.Title;

                        // This is recorded only after a successful parse, so a failed load leaves
                        // Items, Title and the refresh target unchanged.
                        _feed = feed;
                    }
                }
                catch (Exception ex)
                {
                    HandleLongTaskException(ex, false);
                }
                finally
                {
                    // IsBusy is cleared on the UI thread in every path, which re-enables
                    // RefreshCommand.
                    Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                }
            });
        }

        /// <summary>
        /// Being static, this current feed is shared by every instance, and it starts at the first
        /// listed feed.
        /// </summary>
        private static RssFeed _feed = RssFeeds.Feeds.First();

        public static class MyStrings
        {
            public static string Title => "Rss_Title";
        }
    }
}
