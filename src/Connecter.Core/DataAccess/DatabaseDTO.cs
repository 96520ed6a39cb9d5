/*
 * Generic row object whose columns are kept as an ordered list of named properties that other code
 * fills through Properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.DataAccess
{
    public class DatabaseDTO
    {
        public List<DTOProperty> Properties { get; private set; }

        public long ID
        {
            get
            {
                // The id column is matched case-insensitively, so "Id" and "ID" both count. A
                // missing column gives -1, and Convert.ToInt64 accepts numeric or numeric-string
                // values.
                DTOProperty idProperty =
                    Properties.FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));

                return idProperty != null ? Convert.ToInt64(idProperty.Value) : -1;
            }
        }

        public DatabaseDTO()
        {
            Properties = new List<DTOProperty>();
        }

        public void SetPropertyValue(string propertyName, object value)
        {
            // Unlike ID, this lookup is case-sensitive and exact, and with duplicate names the
            // first match wins. Only existing properties can be updated; an unknown name throws
            // instead of adding one.
            DTOProperty property = Properties.FirstOrDefault(p => p.Name == propertyName);

            if (property == null)
            {
                throw new Exception($"Property {propertyName} not found");
            }
            else
            {
                property.Value = value;
            }
        }

        public string GetPropertyValueString(string propertyName, string defaultIfNotFound = null)
        {
            DTOProperty property = Properties.FirstOrDefault(p => p.Name == propertyName);

            if (property != null)
            {
                // A direct cast: a non-string value throws InvalidCastException and a null value
                // returns null. The default is used only when the property is absent.
                return (string) property.Value;
            }
            else
            {
                return defaultIfNotFound;
            }
        }
    }
}
