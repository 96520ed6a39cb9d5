using System;

namespace Connecter.ViewModels
{
    /// <summary>
    /// An animated GIF shown by the lightbox: the view loads and plays the file from Uri instead
    /// of showing one decoded bitmap.
    /// </summary>
    public interface ILightboxGifViewModel
    {
        Uri Uri { get; }
    }
}
