/*
 * Declares an indexable, change-notifying, equatable preview image that reports its width and
 * height.
 */
using System;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    public interface IImagePreview : IIndexable, INotifyPropertyChanging, INotifyPropertyChanged, IEquatable<IImagePreview>
    {
        int Width { get; }
        int Height { get; }
    }
}
