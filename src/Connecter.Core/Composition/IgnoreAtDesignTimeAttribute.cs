namespace Connecter.Composition
{
    /// <summary>
    /// An Assembly has been tagged with the IgnoreAtDesignTime will
    /// not be loaded at design time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    public class IgnoreAtDesignTimeAttribute : System.Attribute
    {
    }
}
