/*
 * Has no zero member, so an uninitialised value names no mode.
 */
namespace Connecter.Model.BusinessObjects
{
    public enum IntersectTagsMode
    {
        Normal = 1,
        InersectTags = 2
    }
}
