using System;

namespace Connecter.Composition
{
    /// <summary>
    /// Both subclasses inherit this usage: assembly only, and at most one instance of each
    /// attribute type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited=false, AllowMultiple=false)]
    public class CatalogAttribute : Attribute
    {

    }

    /// <summary>
    /// Mark an assembly as DesigntimeCatalog.
    /// A DesigntimeCatalog is an Assembly that points to 
    /// Project that will only be used at Design Time.
    /// </summary>
    public class DesigntimeCatalogAttribute : CatalogAttribute
    {

    }

    /// <summary>
    /// Mark an assembly as RuntimeCatalog.
    /// A RuntimeCatalog is an Assembly that points to 
    /// Project that will only be used while the Product Casing is running.
    /// </summary>
    public class RuntimeCatalogAttribute : CatalogAttribute
    {

    }
}
