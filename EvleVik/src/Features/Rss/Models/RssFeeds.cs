using System.Collections.Generic;

namespace EvleVik.Features.Rss.Models
{
    public class RssFeeds
    {
        /// <summary>
        /// Order matters: the channel sheet lists feeds in this order, and the first entry is
        /// loaded when the feed page first becomes active.
        /// </summary>
        public static IEnumerable<RssFeed> Feeds => _feeds;

        static readonly List<RssFeed> _feeds = new()
        {
            new RssFeed()
            {
                Title = "ידיעות אחרונות",
                Url = "http://www.ynet.co.il/Integration/StoryRss2.xml"
            },
            new RssFeed()
            {
                Title = "כלכליסט",
                Url = "https://www.calcalist.co.il/GeneralRSS/0,16335,L-8,00.xml"
            },
            new RssFeed()
            {
                Title = "הארץ",
                Url = "https://www.haaretz.co.il/cmlink/1.1410478"
            }
        };
    }
}
