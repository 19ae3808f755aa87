/*
 * Converts decimals to and from dot-decimal strings and clamps values into optional bounds.
 * Parsing turns commas into dots and falls back to zero, and the string clamp parses first and
 * then reuses the decimal clamp.
 */
namespace GaldaRel.Homematic.Entities.Attributes
{
    using System.Globalization;

    public static class HomematicValueExtensions
    {
        private static readonly CultureInfo DefaultCulture = new("en-GB");

        public static string HmStringValue(this decimal source) => FormatToInvariant(source);

        private static string FormatToInvariant(decimal source) => source.ToString(CultureInfo.InvariantCulture).Replace(",", ".");

        /// <summary>
        /// Commas become dots before the en-GB parse, so "21,5" and "21.5" both give 21.5, and text
        /// that still fails to parse gives 0.
        /// </summary>
        public static decimal DecimalValue(this string source) => source.Replace(",", ".").TryParseOrDefault();

        private static decimal TryParseOrDefault(this string source)
        {
            return decimal.TryParse(source, DefaultCulture, out decimal value)
                ? value
                : decimal.Zero;
        }

        public static decimal ArrangeMinMax(this string value, decimal? min = null, decimal? max = null)
        {
            return DecimalValue(value ?? "").ArrangeMinMax(min, max);
        }

        public static decimal ArrangeMinMax(this decimal value, decimal? min = null, decimal? max = null)
        {
            if (!min.HasValue && !max.HasValue)
            {
                return value;
            }

            // Zero counts as unset and is replaced by min, or by max if there is no min. With min
            // 5 and max 30, 0 gives 5, 40 gives 30 and 12 stays 12. A null bound makes its
            // comparison false, so only a bound that is present clamps.
            if (value == decimal.Zero)
            {
                return min ?? max ?? decimal.Zero;
            }

            if (value < min)
            {
                return min.Value;
            }

            if (value > max)
            {
                return max.Value;
            }

            return value;
        }

    }
}
