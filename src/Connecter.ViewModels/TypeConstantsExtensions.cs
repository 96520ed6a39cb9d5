using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Reads the public constants of a type, e.g. all the setting keys a keys class declares.
    /// </summary>
    internal static class TypeConstantsExtensions
    {
        /// <summary>
        /// The values of the type's public constants of type T (other constants are skipped).
        /// </summary>
        public static IEnumerable<T> GetAllPublicConstantValues<T>(this Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                       .Where(f => f.IsLiteral && !f.IsInitOnly && f.FieldType == typeof(T))
                       .Select(f => (T)f.GetRawConstantValue())
                       .ToArray();
        }
    }
}
