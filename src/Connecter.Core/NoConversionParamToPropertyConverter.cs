/*
 * A converter that returns values unchanged in both directions. The private constructor makes
 * Instance the only object, and ParamToPropertySynchronizer uses it when no converter is passed.
 */
namespace Connecter
{
    public class NoConversionParamToPropertyConverter : IParamToPropertyConverter
    {
        private NoConversionParamToPropertyConverter() { }

        public static readonly NoConversionParamToPropertyConverter Instance = new NoConversionParamToPropertyConverter();

        public object ConvertParamToProperty(object value)
        {
            return value;
        }

        public object ConvertPropertyToParam(object value)
        {
            return value;
        }
    }
}
