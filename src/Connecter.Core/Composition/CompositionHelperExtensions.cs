using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Composition
{
    /// <summary>
    /// This class provides several extensions methods as
    /// to help composition cope with special conditions.
    /// Also gives several helper methods to ask a type informations
    /// related to MEF.
    /// </summary>
    public static class CompositionHelperExtensions
    {
        /// <summary>
        /// Tells if a type is Export.
        /// </summary>
        public static bool IsExport(this System.Type type)
        {
            // Only attributes declared on the type itself are checked. Exports inherited from a
            // base type are not counted.
            return (from attr in type.GetCustomAttributes(false)
                    where attr is ExportAttribute
                    select attr).Any();
        }

        /// <summary>
        /// Gives the export contract as string for a type.
        /// </summary>
        public static string ExportContract(this System.Type type)
        {
            var result = (from attr in type.GetCustomAttributes(false)
                          where attr is ExportAttribute
                          select attr).FirstOrDefault();
            // Uses the first Export attribute found and returns the short type name of its
            // contract, or an empty string when there is none.
            var export = result as ExportAttribute;
            return export == null || export.ContractType == null ? string.Empty : export.ContractType.Name;
        }
    }
}
