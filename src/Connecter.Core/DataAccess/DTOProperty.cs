/*
 * Name-value pair for one column of a database row. Name is fixed at construction, Value can be
 * replaced, and ToString renders "name=value".
 */
namespace Connecter.DataAccess
{
    public class DTOProperty
    {
        public readonly string Name;
        public object Value;

        public DTOProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Name}={Value}";
        }
    }
}
