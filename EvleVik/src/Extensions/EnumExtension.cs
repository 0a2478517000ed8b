/*
 * Reflection helpers that list an enum's values, turn each value into display text, and build a
 * picker items source from those pairs. GetPickerItemsSource feeds each value from GetEnumValues
 * through GetDescription, so picker labels follow the same rules as the enum display-name
 * converter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Humanizer;
using EvleVik.Models;

namespace EvleVik.Extensions
{
    public static class EnumExtension
    {
        #region Methods

        public static T[] GetEnumValues<T>() where T : struct
        {
            // The struct constraint admits any value type, so this runtime check is what rejects
            // non-enum structs such as int.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("GetValues<T> can only be called for types derived from System.Enum", "T");
            }

            return (T[]) Enum.GetValues(typeof(T));
        }

        public static XfPickerItemsSource GetPickerItemsSource<T>() where T : struct
        {
            XfPickerItemsSource source = new XfPickerItemsSource();

            foreach (T val in GetEnumValues<T>().ToList())
            {
                source.AddItem(GetDescription(val as Enum), val);
            }

            return source;
        }

        public static string GetDescription(this Enum @enum)
        {
            MemberInfo[] memInfo = @enum.GetType().GetMember(@enum.ToString());
            if (memInfo.Length <= 0)
            {
                return @enum.ToString();
            }

            object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            // The text comes from the first DescriptionAttribute when there is one; otherwise the
            // member name is humanized, for example HighSpeed becomes "High speed". A value that
            // matches no single member, such as an undefined number or combined flags, has no
            // member of its ToString name, so the raw text is returned.
            return attrs.Any() ? (((DescriptionAttribute) attrs.ElementAt(0)).Description) : @enum.ToString().Humanize();
        }

        #endregion
    }
}
