using System;
using System.Collections.Generic;
using System.Linq;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Outcome of loading a scene's materials: whether it had any, and the texture errors that
    /// did not stop the load.
    /// </summary>
    public class TexturesLoadResult
    {
        public static readonly TexturesLoadResult TexturesNotAvailable = new TexturesLoadResult(false, Enumerable.Empty<Exception>());

        public bool HasTextures { get; private set; }

        public IEnumerable<Exception> Exceptions { get; private set; }

        public TexturesLoadResult(bool hasTextures, IEnumerable<Exception> exceptions)
        {
            HasTextures = hasTextures;
            Exceptions = exceptions;
        }
    }

    public class RenderingEnvironmentSetupResult
    {
        public TexturesLoadResult TexturesLoadResult { get; private set; }

        public RenderingEnvironmentSetupResult(TexturesLoadResult texturesLoadResult)
        {
            TexturesLoadResult = texturesLoadResult;
        }
    }
}
