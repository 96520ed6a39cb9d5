/*
 * Represents a row as a list of named values, reading ID from a property named id and updating
 * only properties that already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Connecter.DataAccess
{
    // Simple database dto.
    public sealed class DatabaseDTO
    {
        public long ID
        {
            get
            {
                // Matches the first property named id in any letter case; if none exists, ID is
                // -1.
                var val = Properties.FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));
                return val != null ? Convert.ToInt64(val.Value) : -1;
            }
        }

        public List<DTOProperty> Properties { get; private set; }

        public DatabaseDTO()
        {
            this.Properties = new List<DTOProperty>();
        }

        public void SetPropertyValue(string propertyName, object value)
        {
            // Exact-case match, unlike ID; unknown names throw instead of adding a property.
            var item = this.Properties.FirstOrDefault(p => p.Name == propertyName);
            if (item == null) throw new ObjectNotFoundException($"Property {propertyName} not found");

            item.Value = value;
        }
    }
}
