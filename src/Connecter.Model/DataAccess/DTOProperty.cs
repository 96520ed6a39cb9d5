/*
 * Pairs a fixed name with a value that can be replaced later.
 */
namespace Connecter.DataAccess
{
    public sealed class DTOProperty
    {
        public readonly string Name;
        public object Value;

        public DTOProperty(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
