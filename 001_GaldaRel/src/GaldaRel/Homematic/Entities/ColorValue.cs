/*
 * Holds one light colour and converts between the hue/saturation/brightness form and 0–255 RGB
 * channels. Instances come only from the two static factories. Create parses HSB strings, derives
 * RGB through HsvToRgb, and then derives the scaled Hsv hue from that RGB through RgBtoHsv.
 * CreateFromRgb parses RGBW strings and derives the white flag. HsbColor returns the stored HSB
 * values unchanged. CalculatedHsbColor recomputes HSB from the RGB channels instead.
 */
using GaldaRel.Homematic.Entities.Attributes;
using System;
using System.Globalization;

namespace GaldaRel.Homematic.Entities
{
    public class ColorValue
    {
        public double AlexaHue { get; set; }

        public double AlexaSaturation { get; set; }

        public double AlexaBrightness { get; set; }

        /// <summary>
        /// Only CreateFromRgb sets this, to true when the parsed white channel is exactly 255.
        /// Create leaves it false.
        /// </summary>
        public bool IsSetToWhite { get; set; }

        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }

        public int White { get; set; }

        /// <summary>
        /// Hue scaled from degrees by 1/1.8, so 0–360° maps to about 0–200. It is set only by
        /// Create.
        /// </summary>
        public int Hsv { get; set; }

        /// <summary>
        /// Private so that the factory methods are the only way to build an instance.
        /// </summary>
        private ColorValue() { }

        public HsbColor HsbColor() => new HsbColor
        {
            Brightness = AlexaBrightness,
            Saturation = AlexaSaturation,
            Hue = AlexaHue
        };

        /// <summary>
        /// Standard RGB-to-HSV conversion: hue in degrees 0–360, saturation and value as fractions
        /// 0–1. For example, (255,0,0) gives h=0 and (0,0,255) gives h=4·60=240.
        /// </summary>
        public HsbColor CalculatedHsbColor()
        {
            double r = Red / 255.0;
            double g = Green / 255.0;
            double b = Blue / 255.0;

            var min = r < g ? r : g;
            min = min < b ? min : b;

            var max = r > g ? r : g;
            max = max > b ? max : b;

            double v = max;
            double h, s;

            double delta = max - min;
            // Grey, including black, has no defined hue, so hue and saturation are both reported
            // as 0.
            if (delta < 0.00001)
            {
                s = 0;
                h = 0;
                return new HsbColor(h, s, v).AsWhite(IsSetToWhite);
            }
            if (max > 0.0)
            {
                s = delta / max;
            }
            else
            {
                s = 0.0;
                h = 0;
                return new HsbColor(h, s, v).AsWhite(IsSetToWhite);
            }
            if (r >= max)
            {
                h = (g - b) / delta;
            }
            else if (g >= max)
            {
                h = 2.0 + (b - r) / delta;
            }
            else
            {
                h = 4.0 + (r - g) / delta;
            }

            // Converts the sextant value to degrees. A red-dominant colour with blue above green
            // gives a negative result, which the next step wraps into 0–360.
            h *= 60.0;

            if (h < 0.0)
            {
                h += 360.0;
            }

            return new HsbColor(h, s, v).AsWhite(IsSetToWhite);
        }

        /// <summary>
        /// A missing or unparsable channel becomes 0. Commas become dots before integer parsing, so
        /// input with a fractional part such as "12,5" fails and yields 0. Parsed values are not
        /// clamped.
        /// </summary>
        public static ColorValue CreateFromRgb(string? red, string? green, string? blue, string? white)
        {
            if (!int.TryParse(red?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out int redValue))
                redValue = 0;
            if (!int.TryParse(green?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out int greenValue))
                greenValue = 0;
            if (!int.TryParse(blue?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out int blueValue))
                blueValue = 0;
            if (!int.TryParse(white?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out int whiteValue))
                whiteValue = 0;

            return new ColorValue
            {
                Red = redValue,
                Green = greenValue,
                Blue = blueValue,
                White = whiteValue,
                IsSetToWhite = whiteValue == 255
            };
        }

        /// <summary>
        /// Commas are turned into dots and parsed with en-GB, so "0,5" and "0.5" both read as 0.5.
        /// Null or unparsable input becomes 0.
        /// </summary>
        public static ColorValue Create(string hueValueString, string saturationValueString, string brightnessValueString)
        {
            if (!double.TryParse(hueValueString?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out double hueValue))
                hueValue = 0;
            if (!double.TryParse(saturationValueString?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out double saturationValue))
                saturationValue = 0;
            if (!double.TryParse(brightnessValueString?.Replace(",", ".") ?? "0", new CultureInfo("en-GB"), out double brightnessValue))
                brightnessValue = 0;

            HsvToRgb(hueValue, saturationValue, brightnessValue, out int rValue, out int gValue, out int bValue);
            // Hsv is taken from the rounded RGB result, not from the input hue. Example: hue 120,
            // s 1, v 1 gives (0,255,0), and that gives Hsv 67.
            var hsvValue = RgBtoHsv(rValue, gValue, bValue);

            return new ColorValue
            {
                AlexaHue = hueValue,
                AlexaSaturation = saturationValue,
                AlexaBrightness = brightnessValue,
                Red = rValue,
                Green = gValue,
                Blue = bValue,
                White = 255,
                Hsv = hsvValue
            };
        }

        /// <summary>
        /// Saturation and value are treated as fractions, because the result is scaled by 255 and
        /// clamped at the end. Hue is first wrapped into [0,360).
        /// </summary>
        private static void HsvToRgb(double hue, double saturation, double value, out int rValue, out int gValue, out int bValue)
        {
            var h = hue;
            while (h < 0) { h += 360; }
            while (h >= 360) { h -= 360; }
            double r,
                   g,
                   b;
            if (value <= 0)
            {
                r = g = b = 0;
            }
            else if (saturation <= 0)
            {
                r = g = b = value;
            }
            else
            {
                // Splits the hue into a sextant i and a fraction f. Example: hue 30, s 1, v 1
                // gives i=0, f=0.5, pv=0, tv=0.5. Case 0 then yields (255,127,0), because the int
                // cast truncates 127.5.
                var hf = h / 60.0;
                var i = (int)Math.Floor(hf);
                var f = hf - i;
                var pv = value * (1 - saturation);
                var qv = value * (1 - saturation * f);
                var tv = value * (1 - saturation * (1 - f));
                switch(i)
                {
                    // Red is the dominant color
                    case 0:
                        r = value;
                        g = tv;
                        b = pv;
                        break;

                    // Green is the dominant color
                    case 1:
                        r = qv;
                        g = value;
                        b = pv;
                        break;
                    case 2:
                        r = pv;
                        g = value;
                        b = tv;
                        break;

                    // Blue is the dominant color
                    case 3:
                        r = pv;
                        g = qv;
                        b = value;
                        break;
                    case 4:
                        r = tv;
                        g = pv;
                        b = value;
                        break;

                    // Red is the dominant color
                    case 5:
                        r = value;
                        g = pv;
                        b = qv;
                        break;

                    // Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to put these here.
                    case 6:
                        r = value;
                        g = tv;
                        b = pv;
                        break;
                    case -1:
                        r = value;
                        g = pv;
                        b = qv;
                        break;

                    // The color is not defined, fall back to grey.
                    default:
                        r = g = b = value;
                        break;
                }
            }
            rValue = Clamp((int)(r * 255.0));
            gValue = Clamp((int)(g * 255.0));
            bValue = Clamp((int)(b * 255.0));
        }

        private static int Clamp(int i)
        {
            return i < 0 ? 0 : (i > 255 ? 255 : i);
        }

        /// <summary>
        /// Returns the hue divided by 1.8 (0–~200) instead of degrees. Grey returns 0.
        /// </summary>
        private static int RgBtoHsv(int rValue, int gValue, int bValue)
        {
            var r = rValue / 255.0;
            var g = gValue / 255.0;
            var b = bValue / 255.0;
            var v_max = Math.Max(Math.Max(r, g), b);
            var v_min = Math.Min(Math.Min(r, g), b);
            var v_delta = v_max - v_min;
            if (v_delta == 0)
                return 0;

            double h; // Hue

            // When two channels tie for the minimum, the first matching branch wins. For
            // (0,255,0), r and b are both minimal, so h=3−1=2, which is 120°.
            if (r == v_min)
                h = 3 - ((g - b) / v_delta);
            else if (b == v_min)
                h = 1 - ((r - g) / v_delta);
            else
                h = 5 - ((b - r) / v_delta);

            var hdeg = 60 * h;
            // 120° becomes 66.67, which Convert.ToInt32 rounds to nearest (ties to even), giving
            // 67.
            var hue = hdeg / 1.8;

            // Allow until 199 for maximum compatibility with older hID instances
            if (hue == 200)
                hue = 199;

            return Convert.ToInt32(hue);
        }
    }
}
