/*
 * Exposes scene statistics read from a Max file as ISceneInfo. Each string field of the wrapped
 * MaxFileInfo becomes a presence flag and an integer count, and both are recomputed on every
 * access.
 */
using Sybelio.FileFormats.Max;

namespace Connecter.Model
{
    internal class MaxSceneInfo : ISceneInfo
    {
        private readonly MaxFileInfo mMaxFileInfo;

        public MaxSceneInfo(MaxFileInfo maxFileInfo)
        {
            // There is no null check here: a null info makes every property throw
            // NullReferenceException when it is read.
            mMaxFileInfo = maxFileInfo;
        }

        public bool HasCameras
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Cameras); }
        }

        public int CamerasCount
        {
            get { return ConvertToInt(mMaxFileInfo.Cameras); }
        }

        public bool HasFaces
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Faces); }
        }

        public int FacesCount
        {
            get { return ConvertToInt(mMaxFileInfo.Faces); }
        }

        public bool HasLights
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Lights); }
        }

        public int LightsCount
        {
            get { return ConvertToInt(mMaxFileInfo.Lights); }
        }

        public bool HasObjects
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Objects); }
        }

        public int ObjectsCount
        {
            get { return ConvertToInt(mMaxFileInfo.Objects); }
        }

        public bool HasShapes
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Shapes); }
        }

        public int ShapesCount
        {
            get { return ConvertToInt(mMaxFileInfo.Shapes); }
        }

        public bool HasVertices
        {
            get { return !string.IsNullOrEmpty(mMaxFileInfo.Vertices); }
        }

        public int VerticesCount
        {
            get { return ConvertToInt(mMaxFileInfo.Vertices); }
        }

        /// <summary>
        /// Null or empty gives -1, the same case in which the matching Has property is false; for
        /// example, Faces "1200" gives 1200 and "" gives -1. Non-numeric text makes int.Parse throw
        /// FormatException, and values beyond the int range make it throw OverflowException.
        /// </summary>
        private int ConvertToInt(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return int.Parse(value);
            }
            return -1;
        }
    }
}
