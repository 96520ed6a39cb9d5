using System;

namespace Connecter.Composition
{
    /// <summary>
    /// Assemblies that are ignored should be marked with this attribute, as they shouldn't be included 
    /// in the MEF catalog
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class IgnoreAtDesignTimeAttribute : Attribute
    {
    }
}
