/*
 * Pattern entry kinds: character classes, exact strings and name references, with None first.
 */
namespace Connecter.Tools
{
  public enum PatternEntryType
  {
    None, WordChars, ExactString, AlphabetChars, Digits, SpecialChars, ItemName, ItemFolderName, ImageFolderName
  }
}
