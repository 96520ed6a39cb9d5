/*
 * Square output sizes from 32 to 8192: member n (0 to 8) has an edge of 32 × 2^n. For example,
 * Size1024 is 5, giving 32 × 32 = 1024, and its Description shows that edge twice.
 */
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{                                        
    internal enum SbsOutputSize
    {
        [Description("32 x 32")]
        Size32,
        [Description("64 x 64")]
        Size64,
        [Description("128 x 128")]
        Size128,
        [Description("256 x 256")]
        Size256,
        [Description("512 x 512")]
        Size512,
        [Description("1024 x 1024")]
        Size1024,
        [Description("2048 x 2048")]
        Size2048,
        [Description("4096 x 4096")]
        Size4096,
        [Description("8192 x 8192")]
        Size8192,
    }
}
