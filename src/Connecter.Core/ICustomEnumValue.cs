/*
 * One value of a custom enumeration: a text ID, its owning type and a display name.
 */
namespace Connecter
{
    public interface ICustomEnumValue
    {
        string ID { get; }
        ICustomEnumType EnumType { get; }
        string DisplayName { get; }
    }
}
