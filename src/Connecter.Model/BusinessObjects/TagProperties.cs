/*
 * String constants naming tag properties. Four of them share names with the keys in
 * TagAttributeKeys.
 */
namespace Connecter.Model.BusinessObjects
{
    public static class TagProperties
    {
        /// <summary>
        /// nameof yields the constant's own identifier, so Name equals "Name", and renaming a
        /// constant also changes its string value.
        /// </summary>
        public const string Name = nameof(Name);
        public const string Path = nameof(Path);
        public const string Icon = nameof(Icon);
        public const string Color = nameof(Color);
        public const string Parent = nameof(Parent);
        public const string TaggedItems = nameof(TaggedItems);
        public const string OrderingPriority = nameof(OrderingPriority);
        public const string ShowFilesInSubtags = nameof(ShowFilesInSubtags);
    }
}
