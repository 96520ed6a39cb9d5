/*
 * Local or Shared destination for attributes.
 */
namespace Connecter.Teamwork.DataAccess
{
    public enum AttributesDestination
    {
        Local,
        Shared
    }
}
