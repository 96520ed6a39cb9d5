/*
 * Carries an object together with the name and value of one of its properties. The non-generic
 * static Create builds an instance with T inferred from the argument, so callers need not spell
 * out the type.
 */
using System;

namespace Connecter.Model
{
    public class ObjectChangeEventArgs<T>
    {
        public T Object { get; private set; }
        public string PropertyName { get; private set; }
        public object PropertyValue { get; private set; }

        public ObjectChangeEventArgs(T obj, string propertyName, object propertyValue)
        {
            this.Object = obj;
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }
    }

    public static class ObjectChangeEventArgs
    {
        public static ObjectChangeEventArgs<T> Create<T>(T obj, string propertyName, object propertyValue)
        {
            return new ObjectChangeEventArgs<T>(obj, propertyName, propertyValue);
        }
    }
}
