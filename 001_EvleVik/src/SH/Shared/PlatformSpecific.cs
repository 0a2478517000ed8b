namespace SH.Shared
{
    /// <summary>
    /// Holds one value per platform so a single setting can differ between Android and iOS.
    /// </summary>
    public class PlatformSpecific<T>
    {
        public virtual T Android { get; set; }
        public virtual T iOS { get; set; }
    }
}
