/*
 * Holds the default duration, TimeSpan.Zero, that MessageDialogOptions copies into every new
 * instance.
 */
using Connecter.Services;
using System;
using System.Windows.Threading;

namespace Connecter.Services
{
    public static class MessageDialogDefaultOptions
    {
        public static readonly TimeSpan Duration = TimeSpan.Zero;
    }
}
