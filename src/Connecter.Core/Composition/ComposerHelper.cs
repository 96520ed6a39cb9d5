/*
 * Splits a set of assemblies into design-time and runtime modules by checking each one for
 * DesigntimeCatalogAttribute or RuntimeCatalogAttribute at assembly level. The Where filters are
 * lazy, so the attribute checks run only when the result is enumerated.
 */
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Connecter.Composition
{
    public static class ComposerHelper
    {
        public static IEnumerable<Assembly> DesigntimeModules(this IEnumerable<Assembly> assemblies)
        {
            return assemblies.Where(a => a.IsDesigntimeModule());
        }

        public static bool IsDesigntimeModule(this Assembly module)
        {
            // An assembly that carries both attributes counts as both a design-time and a runtime
            // module.
            return module.GetCustomAttributes(typeof(DesigntimeCatalogAttribute), true).Any();
        }

        public static IEnumerable<Assembly> RuntimeModules(this IEnumerable<Assembly> assemblies)
        {
            return assemblies.Where(a => a.IsRuntimeModule());
        }

        public static bool IsRuntimeModule(this Assembly module)
        {
            return module.GetCustomAttributes(typeof(RuntimeCatalogAttribute), true).Any();
        }
    }
}
