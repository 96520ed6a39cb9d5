/*
 * Converts values both ways between a parameter form and a property form.
 */
namespace Connecter
{
    public interface IParamToPropertyConverter
    {
        object ConvertParamToProperty(object value);
        object ConvertPropertyToParam(object value);
    }
}
