namespace Connecter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Immutable;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;



    /// <summary>
    /// Handlers catching AuthenticationException also catch a rejected login, since this derives
    /// from it.
    /// </summary>
    [Serializable]
    public class InvalidUsernameOrPasswordExeption : AuthenticationException
    {
        public InvalidUsernameOrPasswordExeption()
        {
        }
        public InvalidUsernameOrPasswordExeption(string message) : base(message) { }
        public InvalidUsernameOrPasswordExeption(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization needs this constructor; it hands the stored state to the base type.
        /// </summary>
        protected InvalidUsernameOrPasswordExeption(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
