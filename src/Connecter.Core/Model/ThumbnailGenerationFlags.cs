/*
 * Declares thumbnail generation modes and the image rotations and flips.
 */
namespace Connecter.Model
{
    public enum ThumbnailGenerationFlags { Performance, Quality };
    public enum TransformationType { Rotation0, Rotation90, Rotation180, Rotation270, FlipX, FlipY, FlipXY };
}
