/*
 * Outcome of resolving a texture slot path, created only through its static factories since the
 * constructor is private.
 */
using System;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class ResolveTexturePathResult {
        internal static ResolveTexturePathResult Successful(AssimpTexturePath texturePath) {
            return new ResolveTexturePathResult(texturePath, null);
        }

        internal static ResolveTexturePathResult Failed(Exception exception) {
            return new ResolveTexturePathResult(AssimpTexturePath.None, exception);
        }

        /// <summary>
        /// Shortcut for a failure whose exception is a TextureFileNotFoundException naming the path
        /// that was looked for.
        /// </summary>
        internal static ResolveTexturePathResult TextureFileNotFound(string textureFilePath) {
            return Failed(new TextureFileNotFoundException(textureFilePath));
        }

        public bool IsSuccessful {
            get { return TexturePath.IsNotNullOrNone(); }
        }

        /// <summary>
        /// Defined as the negation of IsSuccessful, so exactly one of the two flags is true, even
        /// when Exception is null.
        /// </summary>
        public bool HasFailed {
            get { return !IsSuccessful; }
        }

        public AssimpTexturePath TexturePath {
            get;
            private set;
        }

        public Exception Exception {
            get;
            private set;
        }

        private ResolveTexturePathResult(AssimpTexturePath texturePath, Exception exception) {
            TexturePath = texturePath;
            Exception = exception;
        }
    }
}
