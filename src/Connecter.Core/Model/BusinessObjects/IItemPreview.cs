/*
 * Declares an item preview with a type (none, custom or native) and a file path; the interfaces it
 * repeats are already inherited through IImagePreview.
 */
using Connecter.IO;
using sybelio;
using System;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    public interface IItemPreview : IImagePreview, IIndexable, INotifyPropertyChanging, INotifyPropertyChanged, IEquatable<IImagePreview>, IEquatable<IItemPreview>
    {
        ItemPreviewType Type { get; }
        FilePath FilePath { get; }
    }
}
