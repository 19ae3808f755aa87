using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities.Attributes;

/// <summary>
/// Represents a Homematic 'HSB Color' which encapsulates
/// the hue, saturation and value for a color
/// </summary>
public class HsbColor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HsbColor"/> class.
    /// </summary>
    public HsbColor()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HsbColor " />class.
    /// with hue, saturation, and value by using the specified array of values.
    /// </summary>
    /// <param name="hue">The hue value we want to set</param>
    /// <param name="saturation">The saturation value we want to set</param>
    /// <param name="value">The value value we want to set</param>
    public HsbColor(double hue, double saturation, double value)
    {
        Hue = hue;
        Saturation = saturation;
        // The third argument is stored in HSVValue, which is excluded from JSON. Brightness, the
        // serialized "brightness" field, is not set here and stays at its default unless assigned
        // separately.
        HSVValue = value;
    }

    /// <summary>
    /// (H) Representation for the hue (ranges from 0 - 360 degrees)
    /// </summary>
    [JsonProperty("hue")]
    public double Hue { get; set; }

    /// <summary>
    /// (S) Representation of saturation (ranges from 0 - 1), essentially the percentage of white in the color.
    /// </summary>
    [JsonProperty("saturation")]
    public double Saturation { get; set; }

    /// <summary>
    /// (V) Representation of value (ranges from 0 - 1) which is the brightness of the color when present
    /// </summary>
    [JsonProperty("brightness")]
    public double Brightness { get; set; }

    /// <summary>
    /// The HSV-Color property that will be translated to a Homematic-specific HSV color
    /// </summary>
    [JsonIgnore]
    public double HSVValue { get; set; }

    /// <summary>
    /// Indicates whether we are setting the white shade
    /// </summary>
    [JsonIgnore]
    public bool IsSetToWhite { get; set; }

    /// <summary>
    /// Relays a setting to the white shade for the color
    /// </summary>
    /// <param name="asWhite">A value indicating whether we are setting the white shade</param>
    /// <returns></returns>
    public HsbColor AsWhite(bool asWhite)
    {
        // IsSetToWhite is excluded from JSON, so this flag only affects code that reads the object
        // directly.
        IsSetToWhite = asWhite;

        // Returns this same instance rather than a copy, so calls can be chained, as in new
        // HsbColor(h, s, v).AsWhite(true).
        return this;
    }
}
