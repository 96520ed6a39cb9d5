/*
 * Maps names to message types: types are registered first, under their simple Name or an explicit
 * name, then looked up by that name.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Components.Integration
{
    internal class MessageRegistry
    {
        private readonly Dictionary<string, Type> mResponseMessageTypeNameMessageTypeDictonary;

        public MessageRegistry()
        {
            mResponseMessageTypeNameMessageTypeDictonary =
                new Dictionary<string, Type>();
        }

        public void Register(Type type)
        {
            Register(type.Name, type);
        }

        public void Register(string name, Type type)
        {
            // Add throws on a name already registered or a null name, so each name maps to exactly
            // one type.
            mResponseMessageTypeNameMessageTypeDictonary.Add(name, type);
        }

        public bool ContainsTypeFor(string typeName)
        {
            return mResponseMessageTypeNameMessageTypeDictonary.ContainsKey(typeName);
        }

        public Type GetMessageType(string type)
        {
            Type messageType = null;
            // An unknown name leaves messageType null, so callers get null rather than an
            // exception.
            mResponseMessageTypeNameMessageTypeDictonary.TryGetValue(type, out messageType);

            return messageType;
        }
    }
}
