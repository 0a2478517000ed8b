/*
 * Pairs a Url with a Tts string and reports which of them is set.
 */
namespace EvleVik.Models
{
    public class AudioResource
    {
        private string url;
        private string tts;

        public virtual string Url { get => url; set => url = value; }

        public virtual string Tts { get => tts; set => tts = value; }


        public virtual bool HasUrl => !string.IsNullOrEmpty(Url);

        public virtual bool HasTts => !string.IsNullOrEmpty(Tts);


        /// <summary>
        /// True only when both are null or empty; a whitespace-only value still counts as present.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return string.IsNullOrEmpty(Url) && string.IsNullOrEmpty(Tts);
        }
    }
}
