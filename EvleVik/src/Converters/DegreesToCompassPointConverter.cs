/*
 * Turns a heading in degrees into a localized compass point name. Convert takes a double and an
 * optional bool parameter: true picks a 16-point rose and anything else an 8-point rose.
 * DegreesToCompassPoint then picks a translation key by index and passes it to
 * Translator.Translate. Non-double values pass through, so an int or float heading comes back
 * unchanged.
 */
using System;
using System.Globalization;
using EvleVik.Helpers.Multilingual;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class DegreesToCompassPointConverter : IValueConverter
    {
        #region Constants and Fields

        /// <summary>
        /// These are keys for Translator.Translate, not display text; the translated result is what
        /// the binding shows.
        /// </summary>
        private const string North = "Compass_North";

        private const string North_Northeast = "Compass_North_Northeast";

        private const string Northeast = "Compass_Northeast";

        private const string East_Northeast = "Compass_East_Northeast";

        private const string East = "Compass_East";

        private const string East_Southeast = "Compass_East_Southeast";

        private const string Southeast = "Compass_Southeast";

        private const string South_Southeast = "Compass_South_Southeast";

        private const string South = "Compass_South";

        private const string South_Southwest = "Compass_South_Southwest";

        private const string Southwest = "Compass_Southwest";

        private const string West_Southwest = "Compass_West_Southwest";

        private const string West = "Compass_West";

        private const string West_Northwest = "Compass_West_Northwest";

        private const string Northwest = "Compass_Northwest";

        private const string North_Northwest = "Compass_North_Northwest";

        #endregion

        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double d))
            {
                return value;
            }

            int highAccuracy = 0;

            if (parameter is bool b)
            {
                // Masking with 1 leaves only the bool's own value, so true selects the 16-point
                // rose and false or a missing parameter the 8-point one.
                highAccuracy = 1 & (b ? (1) : (0));
            }

            return DegreesToCompassPoint(d, WindCompassRose(highAccuracy != 0));
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static int WindCompassRose(bool highAccuracy)
        {
            return highAccuracy ? 16 : 8;
        }

        /// <summary>
        /// Accepts any rose size: 16 and 8 have their own tables, and every other value falls back
        /// to the four cardinal points. Any exception, such as an out-of-range index from a
        /// negative heading, becomes an empty string.
        /// </summary>
        public static string DegreesToCompassPoint(double degrees, int windCompassRose)
        {
            try
            {
                string result;

                // Each table ends with a second North, so a heading that rounds up to a full turn,
                // such as 355° in the 8-point rose (7.89 rounds to 8), lands on North instead of
                // past the end.
                if (windCompassRose == 16)
                {
                    var windDirections = new[]
                                         {
                                             North,
                                             North_Northeast,
                                             Northeast,
                                             East_Northeast,
                                             East,
                                             East_Southeast,
                                             Southeast,
                                             South_Southeast,
                                             South,
                                             South_Southwest,
                                             Southwest,
                                             West_Southwest,
                                             West,
                                             West_Northwest,
                                             Northwest,
                                             North_Northwest,
                                             North
                                         };

                    // Working in tenths keeps the 22.5° sector width as the whole number 225. For
                    // 200°, 2000 / 225 = 8.89, which rounds to 9, South_Southwest. Math.Round
                    // rounds halves to even, so 11.25° gives 0.5 and rounds to 0, North, while
                    // 33.75° gives 1.5 and rounds to 2, Northeast.
                    result = windDirections[(int) Math.Round(((degrees * 10) % 3600) / 225)];
                }
                else if (windCompassRose == 8)
                {
                    var windDirections = new[]
                                         {
                                             North,
                                             Northeast,
                                             East,
                                             Southeast,
                                             South,
                                             Southwest,
                                             West,
                                             Northwest,
                                             North
                                         };

                    // The % operator keeps the sign. So -10° gives -0.22 and rounds to 0, North,
                    // but -30° gives -0.67, rounds to -1 and throws, which ends in the empty
                    // string. A heading of 720° wraps to 0, North.
                    result = windDirections[(int) Math.Round((degrees % 360) / 45)];
                }
                else
                {
                    var windDirections = new[]
                                         {
                                             North,
                                             East,
                                             South,
                                             West,
                                             North
                                         };

                    // Four-point rose with 90° per sector: 134° gives 1.49 and East, while 136°
                    // gives 1.51 and South.
                    result = windDirections[(int) Math.Round((degrees % 360) / 90)];
                }

                // Exceptions from the translation lookup are caught by the same handler.
                return Translator.Translate(result);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
