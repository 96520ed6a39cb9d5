using System;
using System.IO;

namespace Connecter.Model
{
    /// <summary>
    /// Raised when a file changed on disk since it was read, so an update based on the earlier
    /// read is refused.
    /// </summary>
    [Serializable]
    public class FileModifiedException : IOException
    {
        public FileModifiedException(string message)
            : base(message)
        {
        }

        public FileModifiedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
