/*
 * Converts between .NET types and the assembly-name and type-name pairs that Json.NET writes into
 * serialized data. BindToName writes the short assembly name and the full type name. BindToType
 * reverses that and caches each resolved name in an immutable dictionary, which is replaced on
 * every addition. To resolve a name it looks in its own list of assemblies, then in the assemblies
 * already loaded in the app domain, then calls Assembly.Load. If the exact name is not found, it
 * falls back to matching the simple type name.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;


namespace Connecter.Teamwork
{

	internal class CustomBinder : ISerializationBinder
	{
		private readonly List<Assembly> mAssemblies = new List<Assembly>();
		private ImmutableDictionary<string, Type> mTypeNameTypeDictionary = ImmutableDictionary<string, Type>.Empty;


		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			assemblyName = serializedType.Assembly.GetName().Name;
			typeName = serializedType.FullName;
		}


		public Type BindToType(string assemblyName, string typeName)
		{
			if (!mTypeNameTypeDictionary.TryGetValue(typeName, out Type type))
			{
				if (typeName == "Connecter.Model.BusinessObjects.StatusDetails") // Backward compatibility.
				{
					type = typeof(ItemVersionStatusDetails);
					// The redirect is cached like any other result, so this string comparison runs
					// at most once per name per binder.
					mTypeNameTypeDictionary = mTypeNameTypeDictionary.Add(typeName, type);
				}
				else
				{
					Assembly assembly = mAssemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);
					if (assembly == null)
					{
						assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
							?? Assembly.Load(assemblyName);
						mAssemblies.Add(assembly);
					}

					type = assembly.GetType(typeName, false);
					if (type == null)
					{
						// Fallback when the full name does not resolve: the first type in the
						// assembly whose simple name matches is used. A name ending in "]" is then
						// wrapped as an array type.
						type = assembly.GetTypes().FirstOrDefault(t => MatchType(t, typeName));
						if (typeName.EndsWith("]"))
							type = type.MakeArrayType();
					}

					mTypeNameTypeDictionary = mTypeNameTypeDictionary.Add(typeName, type);
				}
			}

			return type;
		}


		/// <summary>
		/// Reduces the name to its last dot-separated segment with the brackets removed. For
		/// "Ns.Foo[]": the segment is "Foo[]", trimming ']' gives "Foo[", and trimming '[' gives
		/// "Foo", which is compared with type.Name.
		/// </summary>
		private bool MatchType(Type type, string typeName)
		{
			int dotIndex = typeName.LastIndexOf('.');
			string typeTemporaryResult = typeName.Substring(dotIndex + 1);
			string typeFinalResult = typeTemporaryResult.Trim(']');

			string typeFinalResultRemovedBrackets = typeFinalResult.Trim('[').Trim();
			return typeFinalResultRemovedBrackets == type.Name;
		}
	}

}
