/*
 * Whether to pair with a new or an existing pattern, each with a display description.
 */
using System.ComponentModel;

namespace Connecter.ViewModels
{
    public enum PatternPairMode
    {
        [Description("New pattern")]
        New,
        [Description("Existing pattern")]
        Existing
    }
}
