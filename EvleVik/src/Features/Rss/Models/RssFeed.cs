namespace EvleVik.Features.Rss.Models
{
    /// <summary>
    /// Url is passed to XmlReader.Create; Title becomes the page title.
    /// </summary>
    public class RssFeed
    {
        public virtual string Title { get; set; }
        public virtual string Url { get; set; }
    }
}
