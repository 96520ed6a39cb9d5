/*
 * Reports the outcome of a glTF scene load as a status plus either the loaded scene or an error
 * message. The private constructor means results come only from the static factories. Successful
 * fills Scene and leaves ErrorMessage null, while every failure path goes through Failed and
 * leaves Scene null.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfSceneLoadResult
    {
        public static GltfSceneLoadResult Successful(GltfScene scene)
        {
            return new GltfSceneLoadResult() { Status = GltfSceneLoadStatus.Successful, Scene = scene };
        }

        public static GltfSceneLoadResult InvalidFormat(string errorMessage)
        {
            return Failed(GltfSceneLoadStatus.InvalidFormat, errorMessage);
        }

        public static GltfSceneLoadResult UnsupportedVersion(string errorMessage)
        {
            return Failed(GltfSceneLoadStatus.UnsupportedVersion, errorMessage);
        }

        public static GltfSceneLoadResult Failed(GltfSceneLoadStatus status, string errorMessage)
        {
            return new GltfSceneLoadResult() { Status = status, ErrorMessage = errorMessage };
        }

        public GltfScene Scene { get; private set; }

        /// <summary>
        /// Success is judged only by Status, and HasFailed is its exact negation, so any status
        /// other than Successful counts as failure.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return Status == GltfSceneLoadStatus.Successful;
            }
        }

        public bool HasFailed
        {
            get
            {
                return !IsSuccessful;
            }
        }

        public GltfSceneLoadStatus Status
        {
            get;
            private set;
        }

        public string ErrorMessage { get; private set; }
                
        private GltfSceneLoadResult()
        {
        }
    }
}
