/*
 * Holds identity provider entries as Guid-and-name pairs whose values are fixed once the
 * constructor runs; AzureAD is the one entry, kept as a shared static instance.
 */
using System;

namespace Connecter.Teamwork
{
	internal class IdentityProviderInfo
	{
		public Guid Guid { get; private set; }
		public string Name { get; private set; }

		public IdentityProviderInfo(Guid guid, string name)
		{
			Guid = guid;
			Name = name;
		}
	}

	internal static class IdentityProviders
	{
		public static readonly IdentityProviderInfo AzureAD = new IdentityProviderInfo(new Guid("d35fbf1e-f15a-42be-9eba-222a3dba78f9"), "Microsoft");
    }
}
