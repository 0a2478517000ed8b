using System.Collections.Generic;
using System.ServiceModel.Syndication;
using Prism.Commands;
using EvleVik.Helpers;
using EvleVik.Helpers.NuGet;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using Device = Xamarin.Forms.Device;

namespace EvleVik.Features.Rss.ViewModels
{
    /// <summary>
    /// Shows one post and steps through the list it arrived with, which RssFeedViewModel passes
    /// newest first.
    /// </summary>
    public class RssPostViewModel : ShBaseViewModel, IIAutoInitialize
    {
        private List<SyndicationItem> _items;
        private SyndicationItem _post;

        public virtual List<SyndicationItem> ItemsParameter => _items;
        public virtual SyndicationItem PostParameter
        {
            get => _post;
            set
            {
                if (Equals(_post, value))
                    return;

                _post = value;

                // These values derive from the post, so they are announced whenever it changes.
                OnPropertyChanged(nameof(IsNotLast));
                OnPropertyChanged(nameof(IsNotFirst));

                OnPropertyChanged(nameof(PostSummary));

                OnPropertyChanged(nameof(PostParameter));
            }
        }

        private readonly DelegateCommand _openInBrowserCommand;
        public virtual DelegateCommand OpenInBrowserCommand => _openInBrowserCommand;

        private readonly DelegateCommand _nextPostCommand;
        public virtual DelegateCommand NextPostCommand => _nextPostCommand;

        private readonly DelegateCommand _prevPostCommand;
        public virtual DelegateCommand PrevPostCommand => _prevPostCommand;

        /// <summary>
        /// Positions are found by Id, so items sharing an Id count as one position, and an empty
        /// list gives false.
        /// </summary>
        public virtual bool IsNotLast => ItemsParameter.Any() && !PostParameter.Id.Equals(ItemsParameter.Last().Id);
        public virtual bool IsNotFirst => ItemsParameter.Any() && !PostParameter.Id.Equals(ItemsParameter.First().Id);

        /// <summary>
        /// Wraps the summary in a right-to-left div for HTML display, and a missing summary gives
        /// an empty string.
        /// </summary>
        public virtual string PostSummary => PostParameter.Summary == null ? string.Empty : $"<div dir=\"rtl\">{PostParameter.Summary.Text}</div>";

        public RssPostViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _items = new List<SyndicationItem>();
            // A non-null Id keeps the Id comparisons from throwing before navigation supplies a
            // post.
            _post = new SyndicationItem()
            {
                Id = string.Empty
            };

            Title = "Post";

            _openInBrowserCommand = new DelegateCommand(async () =>
            {
                // Only the first link opens, nothing happens when there are no links, and launch
                // failures are written to the console.
                if (PostParameter?.Links != null && PostParameter.Links.Any())
                {
                    try
                    {
                        await Browser.OpenAsync(PostParameter.Links.First().Uri,
                            BrowserLaunchMode.SystemPreferred);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception);
                    }
                }
            });

            _nextPostCommand = new DelegateCommand(() =>
            {
                // OnExecuteNextCommand picks the item just before the current one, so reversing
                // yields the following item: in [A,B,C] with B current, reversed gives C and
                // forward order gives A.
                var reverse = ItemsParameter.ToList();
                reverse.Reverse();
                OnExecuteNextCommand(reverse.AsReadOnly());
            })
            .ObservesCanExecute(() => IsNotLast);

            _prevPostCommand = new DelegateCommand(() =>
            {
                var reverse = ItemsParameter.ToList();
                OnExecuteNextCommand(reverse.AsReadOnly());
            })
            .ObservesCanExecute(() => IsNotFirst);
        }

        public override void AutoInitialize(INavigationParameters? parameters)
        {
            base.AutoInitialize(parameters);
            // ItemsParameter has no setter, so the list is stored through this callback.
            base.AutoInitialize<List<SyndicationItem>>(parameters, nameof(ItemsParameter), value => _items = value);
            base.AutoInitialize<SyndicationItem>(parameters, nameof(PostParameter));
        }

        /// <summary>
        /// Keeps the last item seen before the current post's Id. If the current post is first, the
        /// result is null and nothing changes. If its Id is not found, the final item is chosen.
        /// </summary>
        private void OnExecuteNextCommand(IEnumerable<SyndicationItem> items)
        {
            SyndicationItem? nextPost = null;
            foreach (var syndicationItem in items)
            {
                if (syndicationItem.Id.Equals(PostParameter.Id))
                    break;

                nextPost = syndicationItem;
            }

            if (nextPost is null)
                return;

            PostParameter = nextPost;

            RaisePropertyChanged(nameof(PostParameter));
            RaisePropertyChanged(nameof(PostSummary));
            RaisePropertyChanged(nameof(IsNotLast));
            RaisePropertyChanged(nameof(IsNotFirst));
        }
    }
}
