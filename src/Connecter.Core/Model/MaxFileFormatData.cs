using System;

namespace Connecter.Model
{
    /// <summary>
    /// File fomrat data for the 3d studio Max file format
    /// </summary>
    public class MaxFileFormatData : FileFormatData
    {
        private string mMaxVersion;
        private RendererInfo mRenderer;

        /// <summary>
        /// Gets or sets the max version like 2013
        /// </summary>
        public string MaxVersion
        {
            get
            {
                return mMaxVersion;
            }
            set
            {
                if (string.Equals(mMaxVersion, value))
                {
                    return;
                }
                OnPropertyChanging(MaxFileFormatDataProperties.MaxVersion);
                mMaxVersion = value;
                SetProperty(MaxFileFormatDataProperties.MaxVersion, value);
                OnPropertyChanged(MaxFileFormatDataProperties.MaxVersion);
            }
        }

        /// <summary>
        /// Gets or sets the render
        /// </summary>
        public RendererInfo Renderer
        {
            get
            {
                return mRenderer;
            }
            set
            {
                // Equality goes by name, as on C4dFileFormatData.
                if(mRenderer == value)
                {
                    return;
                }
                OnPropertyChanging(ModelFileFormatDataProperties.Renderer);
                mRenderer = value;
                SetProperty(ModelFileFormatDataProperties.Renderer, value);
                OnPropertyChanged(ModelFileFormatDataProperties.Renderer);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxFileFormatData"/> class.
        /// </summary>
        public MaxFileFormatData()
        {
            mMaxVersion = null;
            SetProperty(MaxFileFormatDataProperties.MaxVersion, null);
            // Set through the fields rather than the setters, so construction raises no change
            // events, and both keys are present from the start.
            mRenderer = Renderers.None;
            SetProperty(ModelFileFormatDataProperties.Renderer, mRenderer);
        }
    }
}
