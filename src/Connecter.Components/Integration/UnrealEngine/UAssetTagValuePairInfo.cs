/*
 * One tag of an Unreal asset, holding the raw key and value plus their display forms; ToString
 * shows only the display forms, e.g. Size: 12 MB.
 */
using Connecter.Model.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class UAssetTagValuePairInfo : IUAssetTagValuePairInfo
    {
        public string Key { get; set; }

        public string KeyDisplayName { get; set; }

        public string Value { get; set; }

        public string ValueDisplayText { get; set; }

        public override string ToString()
        {
            return $"{KeyDisplayName}: {ValueDisplayText}";
        }
    }
}
