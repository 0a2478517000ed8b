using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvleVik.Models.Enums.Common
{
    /// <summary>
    /// Class-based enum: the values are the public static properties of T, each of which must
    /// return a T.
    /// </summary>
    public abstract class EnumBase<T> : IEnumClass
        where T : IEnumClass
    {
        protected EnumBase(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        public static IEnumerable<string> GetNames() => GetValues().Select(e => e.Name);


        /// <summary>
        /// First throws InvalidOperationException when no value has the id or name; on duplicates
        /// the first property declared wins.
        /// </summary>
        public static T GetValue(int id) => GetValues().First(e => e.Id == id);


        public static T GetValue(string name) => GetValues().First(e => e.Name == name);


        /// <summary>
        /// Reflection on every call builds a new list; a public static property of another type
        /// fails the cast.
        /// </summary>
        public static IReadOnlyList<T> GetValues()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Static)
                                .Select(property => (T)property.GetValue(null))
                                .ToList();
        }

        public static explicit operator int(EnumBase<T> t)
        {
            return t.Id;
        }

        public virtual int Id { get; }

        public virtual string Name { get; }

        public virtual string Description { get; }
    }
}
