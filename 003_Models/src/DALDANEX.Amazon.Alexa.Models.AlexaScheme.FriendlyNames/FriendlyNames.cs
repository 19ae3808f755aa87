/*
 * Builds the friendly-name entries that point at a global asset. FriendlyNameAssetValue.Of turns a
 * GlobalAsset into an assetId string through AlexaApiValue(). FriendlyNameAsset.For wraps that
 * value in a descriptor tagged "@type": "asset". FriendlyNames.Create gathers descriptors into an
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames
{
    public class FriendlyNameAsset : IFriendlyNameDescriptor
    {
        [JsonProperty("@type")]
        public string NameType { get; private set; } = "asset";

        [JsonProperty("value")]
        public IFirendlyNameValue FriendlyNameValue { get; set; }

        public static IFriendlyNameDescriptor For(FriendlyNameAssetValue friendlyNameValue)
        {
            return new FriendlyNameAsset
            {
                FriendlyNameValue = friendlyNameValue
            };
        }
    }

    public class FriendlyNameAssetValue : IFirendlyNameValue
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        public static FriendlyNameAssetValue Of(GlobalAsset asset)
        {
            return new FriendlyNameAssetValue
            {
                AssetId = asset.AlexaApiValue()
            };
        }
    }

    public static class FriendlyNames
    {
        public static IFriendlyNameDescriptor[] Create(params IFriendlyNameDescriptor[] friendlyNames)
        {
            // Copies the params array into a new array, so later changes to the caller's array do
            // not reach the result.
            return new List<IFriendlyNameDescriptor>(friendlyNames).ToArray();
        }
    }
}
