/*
 * Maps response type names to CLR types; the dictionary is filled once in the static constructor
 * and afterwards only read, through a key check and a lookup.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal static class MessageRegistry
    {
        private static readonly Dictionary<string, Type> msResponseMessageTypeNameMessageTypeDictonary = new Dictionary<string, Type>();

        static MessageRegistry()
        {
            // The default comparer matches keys ordinally and case-sensitively, and Add throws on
            // a duplicate name, which would fail type initialization.
            msResponseMessageTypeNameMessageTypeDictonary.Add("ErrorResponse", typeof(ErrorResponse));
            msResponseMessageTypeNameMessageTypeDictonary.Add("GenericResponse", typeof(GenericResponse));
            msResponseMessageTypeNameMessageTypeDictonary.Add("GetMaterialsDataResponse", typeof(GetMaterialsDataResponse));
            msResponseMessageTypeNameMessageTypeDictonary.Add("GetMaterialsMetadataResponse", typeof(GetMaterialsMetadataResponse));
            msResponseMessageTypeNameMessageTypeDictonary.Add("GenerateMaterialPreviewResponse", typeof(GenerateMaterialPreviewResponse));
        }

        public static bool ContainsResponseFor(string typeName)
        {
            return msResponseMessageTypeNameMessageTypeDictonary.ContainsKey(typeName);
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; a null name makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public static Type GetResponseType(string type)
        {
            Type t = null;
            msResponseMessageTypeNameMessageTypeDictonary.TryGetValue(type, out t);
            return t;
        }
    }
}
