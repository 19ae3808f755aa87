/*
 * Builds the two kinds of friendly name descriptor. For(locale, text) wraps the text and locale in
 * a FriendlyNameText. For(GlobalAsset) hands a value made from the asset to FriendlyNameAsset. The
 * JsonProperty names set the keys Newtonsoft.Json uses, with "@type" starting as "text" for text
 * names.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames
{
    /// <summary>
    /// Creates friendly names: a text in a locale or an asset of the Alexa global catalog.
    /// </summary>
    public static class FriendlyName
    {
        public static IFriendlyNameDescriptor For(string locale, string text)
        {
            // No check is made on locale or text, so null values are stored as they are.
            return new FriendlyNameText
            {
                FriendlyNameValue = new FriendlyNameTextValue
                {
                    Text = text,
                    Locale = locale
                }
            };
        }

        public static IFriendlyNameDescriptor For(GlobalAsset asset)
        {
            return FriendlyNameAsset.For(FriendlyNameAssetValue.Of(asset));
        }
    }

    public class FriendlyNameText : IFriendlyNameDescriptor
    {
        [JsonProperty("@type")]
        public string NameType { get; private set; } = "text";

        [JsonProperty("value")]
        public IFirendlyNameValue FriendlyNameValue { get; set; }
    }

    public class FriendlyNameTextValue : IFirendlyNameValue
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }
    }
}
