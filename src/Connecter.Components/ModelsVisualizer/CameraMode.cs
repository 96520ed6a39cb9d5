/*
 * A named camera mode with an on/off flag; CameraController keeps one of them active and picks its
 * rotation style by the active mode's display name.
 */
using Connecter.Components.ModelsVisualizer;

namespace Connecter.Components.ModelsVisualizer
{
    internal class CameraMode : ICameraMode
    {
        #region Properties

        public string DisplayName
        {
            get;
            private set;
        }

        /// <summary>
        /// Left public so CameraController.Activate can clear and set it.
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public CameraMode(string displayName, bool isActive)
        {
            DisplayName = displayName;
            IsActive = isActive;
        }

        #endregion
    }
}
