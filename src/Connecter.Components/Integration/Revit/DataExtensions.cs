/*
 * Converts Revit service response objects into model types. Family details copy category, host and
 * type count one to one. Each family type becomes family data holding its name and its parameters'
 * name, value with units and group.
 */
using System.Linq;
using Connecter.Model;

namespace Connecter.Components.Integration.Revit
{
    static class DataExtensions
    {
        public static RevitFamilyDetails ToFamilyDetails(this GetFamilyDetailsResponse response)
        {
            return new RevitFamilyDetails
            {
                RevitCategory = response.RevitCategory,
                Host = response.Host,
                NumberOfTypes = response.NumberOfTypes
            };
        }

        public static System.Collections.Generic.IEnumerable<RevitFamilyData> ToFamilyData(this FamilyTypeDTO[] familyTypes)
        {
            // ToArray runs the outer projection right away, so each call builds all the family
            // data at once.
            return familyTypes.Select(t => new RevitFamilyData(t.Name, t.Parameters.Select(p => new RevitParameterInfo(p.Name, p.ValueWithUnits, p.ParameterGroup)))).ToArray();
        }
    }
}
