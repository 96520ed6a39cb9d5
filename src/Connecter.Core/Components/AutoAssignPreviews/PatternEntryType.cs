/*
 * Kinds of pattern entry; None is first, so a default value means none.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum PatternEntryType
    {
        None,
        WordChars,
        ExactString,
        AlphabetChars,
        Digits,
        SpecialChars,
        ItemName,
        ItemFolderName,
        ImageFolderName
    }
}
