/*
 * Low, mid or high resource levels, each with a Description attribute matching its name.
 */
using System.ComponentModel;

namespace Connecter.Teamwork.MetadataHervester
{
    enum HarvestMetadataResourceUsage
    {
        [Description("Low")]
        Low,
        [Description("Mid")]
        Mid,
        [Description("High")]
        High
    }
}
