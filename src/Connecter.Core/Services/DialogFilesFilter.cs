/*
 * Describes a file-dialog filter as a title plus a list of allowed extensions. The factory methods
 * convert strings to FileExtension values first and then pick the title.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Services
{
    public class DialogFilesFilter
    {
        public static DialogFilesFilter ForExtension(string fileExtension)
        {
            return ForExtension(fileExtension.ToFileExtension());
        }

        public static DialogFilesFilter ForExtension(FileExtension fileExtension)
        {
            // A single-extension filter is titled with the extension's ValueWithoutDot.
            return new DialogFilesFilter(fileExtension.ValueWithoutDot, fileExtension);
        }

        public static DialogFilesFilter ForExtensions(IEnumerable<string> fileExtensions)
        {
            return ForExtensions(fileExtensions.ToFileExtensions());
        }

        public static DialogFilesFilter ForExtensions(IReadOnlyList<FileExtension> fileExtensions)
        {
            // Every multi-extension filter gets the fixed title Extensions.
            return new DialogFilesFilter("Extensions", fileExtensions);
        }

        public string Title { get; private set; }
        public IReadOnlyList<FileExtension> Extensions { get; private set; }

        public DialogFilesFilter(string title, params FileExtension[] extensions) : this(title, extensions.ToList())
        { }

        public DialogFilesFilter(string title, IReadOnlyList<FileExtension> extensions)
        {
            Title = title;
            // This constructor keeps the list reference as passed, while the params constructor
            // copies its array into a new list.
            Extensions = extensions;
        }

        public bool PassesFilter(FileExtension fileExtension)
        {
            // Uses Enumerable.Contains with FileExtension's default equality, so an empty list
            // rejects every extension.
            return Extensions.Contains(fileExtension);
        }
    }
}
