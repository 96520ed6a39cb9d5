using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Reflects the scene loading result
    /// </summary>
    internal class LoadSceneResult
    {
        #region Constructors private

        /// <summary>
        /// Warnings starts empty, so it is non-null for every factory except WithScene called with
        /// null warnings.
        /// </summary>
        private LoadSceneResult()
        {
            this.Warnings = Enumerable.Empty<string>();
        }

        #endregion Constructors private

        #region Factory methods
        /// <summary>
        /// Instantiates a new result object for successful scene load
        /// </summary>
        public static LoadSceneResult WithScene(IScene scene)
        {
            return WithScene(scene, Enumerable.Empty<string>());
        }

        /// <summary>
        /// Instantiates a new result object for successful scene load with warning
        /// </summary>
        public static LoadSceneResult WithScene(IScene scene, IEnumerable<string> warnings)
        {
            return new LoadSceneResult
            {
                Scene = scene,
                Status = LoadSceneResultStatus.Successful,
                Warnings = warnings
            };
        }

        /// <summary>
        /// Instantiates a new result object for a failed material load due to unexpected erros
        /// </summary>
        public static LoadSceneResult FromUnexpectedError(Exception ex)
        {
            // The user-facing message is always the same generic text. The cause is kept only in
            // Exception.
            return new LoadSceneResult
            {
                Exception = ex,
                ErrorMessage = "Sorry... something went wrong",
                Status = LoadSceneResultStatus.UnexpectedError
            };
        }

        /// <summary>
        /// Instantiates a new result object for a failed material load due to scene error message
        /// </summary>
        public static LoadSceneResult UnsupportedScene(string errorMessage)
        {
            // Scene stays null for every failed status, so callers must check IsSuccessful before
            // reading Scene.
            return new LoadSceneResult
            {
                ErrorMessage = errorMessage,
                Status = LoadSceneResultStatus.UnsupportedScene
            };
        }

        /// <summary>
        /// Occurs when scene file is not found
        /// </summary>
        public static readonly LoadSceneResult SceneNotAvailable =
            new LoadSceneResult
            {
                Status = LoadSceneResultStatus.SceneNotAvailable,
                ErrorMessage = ErrorMessages.InteractiveViewer.SceneIsNotAvailable
            };
        #endregion //Factory methods

        #region Instance Properties

        /// <summary>
        /// Gets the scene to be displayed in the 3D viewer
        /// </summary>
        public IScene Scene { get; private set; }

        public LoadSceneResultStatus Status { get; private set; }

        public Exception Exception { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool IsSuccessful
        {
            get
            {
                return this.Status == LoadSceneResultStatus.Successful;
            }
        }

        public bool HasFailed
        {
            get
            {
                return !this.IsSuccessful;
            }
        }

        public IEnumerable<string> Warnings { get; private set; }

       

        #endregion //Instance Properties
    }
}
