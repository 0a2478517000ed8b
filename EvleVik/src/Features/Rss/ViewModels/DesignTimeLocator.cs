using System.ServiceModel.Syndication;
using Prism.Commands;
using EvleVik.Features.Rss.Models;
using EvleVik.Helpers;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using Prism.Common;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace EvleVik.Features.Rss.ViewModels
{
    /// <summary>
    /// Every member returns null, so only the member types are exposed and nothing is ever
    /// constructed through it.
    /// </summary>
    internal class DesignTimeLocator
    {
        public static RssFeedViewModel RssFeedViewModel => null;
        public static RssPostViewModel RssPostViewModel => null;
        public static SyndicationItem SyndicationItem => null;
    }
}
