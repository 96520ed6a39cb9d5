/*
 * Pairs a value with a success flag. Successful wraps a value, and Failed is one shared failure
 * instance per type argument. The non-generic subclass fixes the value type to object and hides
 * both factories with new, so they return the subclass type.
 */
namespace Connecter
{
    public class GetPropertyValueResult<T>
    {
        public static GetPropertyValueResult<T> Successful(T value)
        {
            return new GetPropertyValueResult<T>(value, isSuccessful: true);
        }

        /// <summary>
        /// Created once per closed generic type, e.g. GetPropertyValueResult&lt;int&gt;.Failed has
        /// Value 0 and IsSuccessful false.
        /// </summary>
        public static GetPropertyValueResult<T> Failed = new GetPropertyValueResult<T>(default(T), isSuccessful: false);

        public T Value { get; private set; }

        public bool IsSuccessful { get; private set; }

        public GetPropertyValueResult(T value, bool isSuccessful)
        {
            Value = value;
            IsSuccessful = isSuccessful;
        }
    }

    public class GetPropertyValueResult : GetPropertyValueResult<object>
    {
        public new static GetPropertyValueResult Successful(object value)
        {
            return new GetPropertyValueResult(value, isSuccessful: true);
        }

        public new static GetPropertyValueResult Failed = new GetPropertyValueResult(null, isSuccessful: false);

        public GetPropertyValueResult(object value, bool isSuccessful) : base(value, isSuccessful)
        {
        }
    }
}
