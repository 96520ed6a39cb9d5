/*
 * Row for a nested object: it reads the object once at construction and exposes an EditCommand
 * that asks the control to open it in edit mode under the row's title. Nothing is written back
 * from this row.
 */
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
    internal class DynamicAttributeObject : DynamicAttribute
    {
        public DynamicAttributeObject(AttributesCreationArgs args)
            : base(args)
        {
            // Object is read only here. Accessor changes later do not refresh it, because
            // OnAttributeValueChanged is not overridden.
            Object = mAccessor.GetValue<object>();
            EditCommand = new DelegateCommand(() => EditCommandAction());
        }

        public object Object { get; private set; }

        public DelegateCommand EditCommand { get; private set; }

        protected override void UpdateValueCore()
        {
            //Do nothing - There is nothing to update
        }

        private void EditCommandAction()
        {
            // When the value is null, the command does nothing.
            if (Object != null)
            {
                Control.EnterEditMode(Title, Object);
            }
        }
    }
}
