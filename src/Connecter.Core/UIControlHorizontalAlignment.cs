namespace Connecter
{
    /// <summary>
    /// Alignment choice used by UI controls.
    /// </summary>
    public enum UIControlHorizontalAlignment { Left, Right, Center }
}
