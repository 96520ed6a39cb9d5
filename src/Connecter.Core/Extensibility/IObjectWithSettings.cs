namespace Connecter.Extensibility
{
    /// <summary>
    /// Marks an object whose properties, described by DynamicAttributeDescriptor attributes, are
    /// shown and edited as settings in the preferences.
    /// </summary>
    public interface IObjectWithSettings
    {
    }
}
