using System;

namespace EvleVik.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MatchParentAttribute : Attribute
    {
        /// <summary>
        /// Name of a property on the parent that the marked property corresponds to.
        /// </summary>
        public readonly string ParentPropertyName;

        public MatchParentAttribute(string parentPropertyName)
        {
            this.ParentPropertyName = parentPropertyName;
        }
    }
}
