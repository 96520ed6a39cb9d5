namespace Connecter
{
    using Centroid.Models;
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Immutable;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using Centroid.Http;

    using SybeLio.Framework.Core;
    using SybeLio.Framework.Core.Extensions;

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
