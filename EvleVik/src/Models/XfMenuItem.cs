using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;

namespace EvleVik.Models
{
    /// <summary>
    /// Plain menu model with no change notification, so changes after binding are not shown until
    /// the item is rebound.
    /// </summary>
    public class XfMenuItem
    {

        private int _id;
        private string _name;
        private string _faIcon;
        private bool _isVisible = true;


        public virtual int Id
        {
            get => _id;
            set
            {
                _id = value;
            }
        }

        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;
            }
        }

        public virtual string FAIcon
        {
            get => _faIcon;
            set
            {
                _faIcon = value;
            }
        }

        public virtual bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
            }
        }


        /// <summary>
        /// Name acts as both the translation key and the fallback; a null Name passes null to
        /// Translate.
        /// </summary>
        public virtual string Label => Name.Translate(Name, null);

        public virtual string Content
        {
            get
            {
                // The icon glyph and the label are joined by four spaces into one display string.
                if (!string.IsNullOrWhiteSpace(FAIcon))
                    return FAIcon + "    " + Label;

                return Label;
            }
        }

        public override string ToString()
        {
            return Content;
        }



        /// <summary>
        /// Shallow copy; all fields are values or strings, so the clone changes independently.
        /// </summary>
        public virtual XfMenuItem Clone()
        {
            return (XfMenuItem)this.MemberwiseClone();
        }
    }
}
