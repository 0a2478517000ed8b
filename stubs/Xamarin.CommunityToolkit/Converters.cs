// Stand-in for Xamarin.CommunityToolkit's converters and the XAML namespace http://xamarin.com/schemas/2020/toolkit.
using System;
using System.Globalization;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>true ⇄ false, both ways; anything but a bool is an error.</summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        static object Invert(object value) =>
            value is bool b ? !b : throw new ArgumentException("Value is not a valid boolean", nameof(value));
    }
}

// Namespaces the app imports without using anything in them.
namespace Xamarin.CommunityToolkit.Helpers { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.Extensions { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.Markup { internal static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.UI.Views.Options { internal static class NamespaceAnchor { } }
