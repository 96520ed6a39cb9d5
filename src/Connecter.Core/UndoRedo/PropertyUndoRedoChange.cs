using System.Reflection;

namespace Connecter.UndoRedo
{
    /// <summary>
    /// A change of one property of an object: undo writes the old value back to the property,
    /// redo writes the new value.
    /// </summary>
    public class PropertyUndoRedoChange : UndoRedoChange
    {
        private const BindingFlags PropertyFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public object Target { get; private set; }

        public string PropertyName { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        protected PropertyUndoRedoChange(object target, string propertyName, object oldValue, object newValue)
        {
            Target = target;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public static PropertyUndoRedoChange Create<T>(object target, string propertyName, T oldValue, T newValue)
        {
            return new PropertyUndoRedoChange(target, propertyName, oldValue, newValue);
        }

        /// <summary>
        /// The same change with this change's old value and the value the property has now as the
        /// new value (used when several changes of one property are tracked as one).
        /// </summary>
        public PropertyUndoRedoChange WithCurrentOldValueAndLatestNewValueFromTarget()
        {
            return new PropertyUndoRedoChange(Target, PropertyName, OldValue, GetProperty().GetValue(Target, null));
        }

        public override void Undo()
        {
            GetProperty().SetValue(Target, OldValue, null);
        }

        public override void Redo()
        {
            GetProperty().SetValue(Target, NewValue, null);
        }

        private PropertyInfo GetProperty()
        {
            return Target.GetType().GetProperty(PropertyName, PropertyFlags);
        }
    }
}
