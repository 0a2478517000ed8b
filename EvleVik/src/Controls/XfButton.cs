/*
 * Button whose Text is rebuilt from two bindable strings, FAIcon and FAText, whenever either one
 * changes. It also holds vertical and horizontal content alignment values, both centered by
 * default, which this class exposes but does not apply itself.
 */
using System;
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfButton : Xamarin.Forms.Button
    {
        public static BindableProperty VerticalContentAlignmentProperty = BindableProperty.Create(
            "VerticalContentAlignment",
            typeof(TextAlignment),
            typeof(XfButton),
            TextAlignment.Center);


        public static BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create(
            "HorizontalContentAlignment",
            typeof(TextAlignment),
            typeof(XfButton),
            TextAlignment.Center);


        public static BindableProperty FAIconProperty = BindableProperty.Create(
            "FAIcon",
            typeof(string),
            typeof(XfButton));


        public static BindableProperty FATextProperty = BindableProperty.Create(
            "FAText",
            typeof(string),
            typeof(XfButton));

        public virtual TextAlignment VerticalContentAlignment
        {
            get => (TextAlignment) GetValue(VerticalContentAlignmentProperty);
        }

        public virtual TextAlignment HorizontalContentAlignment
        {
            get => (TextAlignment) GetValue(HorizontalContentAlignmentProperty);
        }

        public virtual string FAIcon
        {
            get => (string) GetValue(FAIconProperty);
        }

        public virtual string FAText
        {
            get => (string) GetValue(FATextProperty);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Base handling runs first, before Text is replaced.
            base.OnPropertyChanged(propertyName);

            // A null or blank name matches no property, so nothing is rebuilt.
            if (string.IsNullOrWhiteSpace(propertyName))
                return;

            // These literals must match the names passed to BindableProperty.Create; if either
            // side is renamed, Text stops updating.
            if (propertyName.Equals("FAIcon") || propertyName.Equals("FAText"))
            {
                // The result is the icon, two spaces, then the text. FAIcon "X" with FAText "Save"
                // gives "X  Save", and a null icon gives "  Save".
                Text = $"{FAIcon}  {FAText}";
            }
        }
    }
}
