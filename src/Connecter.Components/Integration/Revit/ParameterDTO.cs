/*
 * Holds one parameter's name, its value text with units and its group name, and can be built empty
 * or from all three.
 */
namespace Connecter.Components.Integration.Revit
{
    class ParameterDTO
    {
        public string Name { get; set; }
        public string ValueWithUnits { get; set; }
        public string ParameterGroup { get; set; }

        public ParameterDTO()
        {
        }

        /// <summary>
        /// Stores the three arguments as given, without checks.
        /// </summary>
        public ParameterDTO(string name, string valueWithUnits, string parameterGroup)
        {
            Name = name;
            ValueWithUnits = valueWithUnits;
            ParameterGroup = parameterGroup;
        }
    }
}
