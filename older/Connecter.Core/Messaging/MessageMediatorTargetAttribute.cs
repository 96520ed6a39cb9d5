/*
 * Method attribute, one per method and inherited by overrides, holding an optional string key that
 * stays null when no key is given.
 */
using System;

namespace Connecter.Messaging
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class MessageMediatorTargetAttribute : Attribute
    {
        public object MessageKey { get; private set; }
        public MessageMediatorTargetAttribute()
        {
            MessageKey = null;
        }
        public MessageMediatorTargetAttribute(string messageKey)
        {
            MessageKey = messageKey;
        }
    }
}
