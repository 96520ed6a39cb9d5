using System;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    /// <summary>
    /// A named value attached to a web product; once read-only, any later write to Value throws.
    /// </summary>
    public class WebProductExternalProperty
    {
        /// <summary>
        /// Whether the value is read only
        /// </summary>
        public bool IsReadOnly { get; private set; }
        /// <summary>
        /// The name of the property
        /// </summary>
        public string Name { get; private set; }

        private object mValue;
        /// <summary>
        /// Value of the property. Prefer to use typed methods to be sure about the type of your value.
        /// </summary>
        public object Value
        {
            get
            {
                return mValue;
            }
            set
            {
                if (this.IsReadOnly)
                    throw new WebProductExternalPropertyException(String.Format("Cannot set web product external property {0}! It's read only", this.Name));
                mValue = value;
            }
        }

        public WebProductExternalProperty(string name, object value, bool isReadOnly)
        {
            this.Name = name;
            this.Value = value;
            // IsReadOnly is assigned after Value so that the setter's read-only check passes
            // during construction; swapping these lines would make every read-only property throw
            // here.
            this.IsReadOnly = isReadOnly;
        }
    }
}
