/*
 * Holds a title and a number taken from a file name; a negative number marks a name in which no
 * number was found.
 */
namespace Connecter.ViewModels.Gallery
{
  internal class FileNameInfo
  {
    public int Number { get; private set; }

    public string Title { get; private set; }

    public bool IsNumbered { get { return Number > -1; } }

    public FileNameInfo(string title, int number)
    {
      Title = title;
      Number = number;
    }

    public bool HasSameNumberAs(FileNameInfo other)
    {
      return other.Number == Number;
    }
  }
}
