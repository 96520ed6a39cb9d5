/*
 * Outcome of resolving a texture slot to a source, built through Failed, which stores
 * TextureSource.None with the exception, or Successful, which stores the source with no exception.
 */
using System;

namespace Connecter.Components.ModelsVisualizer.Assimp {
    internal class GetTextureSourceForSlotResult {
        internal static GetTextureSourceForSlotResult Failed(Exception ex) {
            return new GetTextureSourceForSlotResult(TextureSource.None, ex);
        }

        internal static GetTextureSourceForSlotResult Successful(TextureSource textureSource) {
            return new GetTextureSourceForSlotResult(textureSource, null);
        }

        public TextureSource TextureSource {
            get;
            private set;
        }

        public Exception Exception {
            get;
            private set;
        }

        /// <summary>
        /// Success is judged by the source alone and failure by the exception alone, so the two
        /// flags are independent; a result made by Failed(null) reports neither.
        /// </summary>
        public bool IsSuccessful {
            get { return TextureSource.IsNotNullOrNone(); }
        }

        public bool HasFailed {
            get { return Exception != null; }
        }

        public GetTextureSourceForSlotResult(TextureSource textureDataSource, Exception exception) {
            TextureSource = textureDataSource;
            Exception = exception;
        }
    }
}
