/*
 * Builds a nested set of attributes from the attribute's value, using creation options from
 * WithRandonGroupName, and forwards each update to every child. A null value yields an empty child
 * list, so updates then do nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Views
{
    internal class DynamicAttributeMutexGroup : DynamicAttribute
    {
        public IEnumerable<DynamicAttribute> Attributes { get; private set; }

        public DynamicAttributeMutexGroup(AttributesCreationArgs args) : base(args)
        {
            object value = mAccessor.GetValue();
            if (value != null)
            {
                DynamicAttributesCreationOptions creationOptions = DynamicAttributesCreationOptions.WithRandonGroupName(args.Group, Control);
                Attributes = DynamicAttributeFactory.Create(value, creationOptions);
            }
            else
            {
                Attributes = Enumerable.Empty<DynamicAttribute>();
            }

        }

        protected override void UpdateValueCore()
        {
            foreach (DynamicAttribute attribute in Attributes)
            {
                // Children write back in the order the factory returned them.
                attribute.UpdateValue();
            }
        }

    }

}
