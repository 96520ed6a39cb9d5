namespace Connecter.Model
{
    /// <summary>
    /// File format data for the Cinema 4D file format
    /// </summary>
    public class C4dFileFormatData : FileFormatData
    {
        private RendererInfo mRenderer;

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
                // RendererInfo compares by name, so assigning another instance with the same name
                // raises no change events.
                if (mRenderer == value)
                {
                    return;
                }
                // Events bracket both the field and the dictionary update, so handlers of Changed
                // see the typed property and GetPropertyValue agree.
                OnPropertyChanging(ModelFileFormatDataProperties.Renderer);
                mRenderer = value;
                SetProperty(ModelFileFormatDataProperties.Renderer, value);
                OnPropertyChanged(ModelFileFormatDataProperties.Renderer);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C4dFileFormatData"/> class.
        /// </summary>
        public C4dFileFormatData()
        {
            // The setter returns early when the value already equals the field, so this only works
            // because the field starts null; the next line then stores the entry again, which has
            // the same effect.
            Renderer = Renderers.None;
            SetProperty(ModelFileFormatDataProperties.Renderer, Renderer);
        }

    }
}
