namespace sybelio.Media
{
    /// <summary>
    /// The shape of an image: wider than high (Horizontal, also called Landscape), higher than
    /// wide (Vertical, also called Portrait) or Square.
    /// </summary>
    public enum ImageProportions
    {
        Square,
        Horizontal,
        Vertical,
        Landscape,
        Portrait
    }
}
