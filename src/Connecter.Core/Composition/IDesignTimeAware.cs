namespace Connecter.Composition
{
    /// <summary>
    /// Lets a part set itself up differently when loaded by a designer.
    /// </summary>
    public interface IDesignTimeAware
    {
        void DesignTimeInitialization();
    }
}
