/*
 * A named value whose setter refuses writes once the property is marked read-only.
 */
using System;

namespace Connecter
{
    public class ExternalProperty
    {
        private object mValue;

        public bool IsReadOnly { get; private set; }
        public string Name { get; private set; }

        public object Value
        {
            get { return mValue; }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException(string.Format("Cannot set external property {0}! It's read only", Name));

                mValue = value;
            }
        }

        public ExternalProperty(string name, object value, bool isReadOnly)
        {
            Name = name;
            // Value is assigned before IsReadOnly is set, so the initial value is stored even for
            // read-only properties; later writes through Value then throw
            // InvalidOperationException.
            Value = value;
            IsReadOnly = isReadOnly;
        }
    }
}
