/*
 * Binds a text-editing control to a property that may hold a string, a char or some other value.
 * Reading turns any non-null value into text, and writing hands back a single char when the
 * property currently holds a char.
 */
namespace Connecter.Views
{
    class DynamicAttributeCharacterInput : DynamicAttribute<string>
    {
        public DynamicAttributeCharacterInput(AttributesCreationArgs args) : base(args)
        {
        }

        protected override string GetValueFromProperty()
        {
            var value = mAccessor.GetValue();
            if (value == null)
            {
                return null;
            }
            if (value.GetType() == typeof(string))
            {
                return value as string;
            }
            // Any other type is shown through its ToString text.
            return value.ToString();
        }

        protected override object GetValueForPropertyUpdate()
        {
            var value = mAccessor.GetValue();
            if (value == null)
            {
                return Value;
            }
            if (value.GetType() == typeof(char))
            {
                if (string.IsNullOrEmpty(Value))
                {
                    return value;
                }
                // Only the first character is kept, so an edit of "ab" writes 'a'. An empty or
                // null edit returns the property's current char instead.
                return Value[0];
            }
            return Value;
        }
    }
}
