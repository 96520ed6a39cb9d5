/*
 * Carries the outcome of loading materials: whether textures were available, and the exceptions
 * collected along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer
{
    public class TexturesLoadResult
    {
        /// <summary>
        /// Shared instance for scenes without materials: no textures and no exceptions.
        /// </summary>
        public static TexturesLoadResult TexturesNotAvailable = new TexturesLoadResult(false, Enumerable.Empty<Exception>());

        public Boolean HasTextures { get; private set; }
        public IEnumerable<Exception> Exceptions { get; private set; }

        public TexturesLoadResult(Boolean hasTextures, IEnumerable<Exception> exceptions)
        {
            this.HasTextures = hasTextures;
            this.Exceptions = exceptions;
        }
    }
}
