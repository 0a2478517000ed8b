using System.ComponentModel;
using EvleVik.Helpers.Multilingual;

namespace EvleVik.Attributes
{   
    /// <summary>
    /// Description attribute whose text is looked up by Key each time it is read, with
    /// DefaultDescription passed as the fallback.
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private string fob;
        
        private string foc;
        
        public LocalizedDescriptionAttribute()
        {
        }

        /// <summary>
        /// The default also goes to the base constructor, but the overridden Description never
        /// reads that base value.
        /// </summary>
        public LocalizedDescriptionAttribute(string key, string defaultDescription = "") : base(defaultDescription)
        {
            this.Key = key;
            this.DefaultDescription = defaultDescription;
        }

        public virtual string Key
        {
            get
            {
                return this.fob;
            }
            set
            {
                this.fob = value;
            }
        }

        public virtual string DefaultDescription
        {
            get
            {
                return this.foc;
            }
            set
            {
                this.foc = value;
            }
        }

        public override string Description
        {
            get
            {
                return Translator.Translate(this.Key, this.DefaultDescription);
            }
        }
    }
}
