/*
 * Integer keys stored in RepositoryAttribute.Attribute, one per repository setting; the values 1
 * to 6 are all distinct.
 */
using System;

namespace Connecter.Model
{
	public static class RepositoryAttributeKeys
	{
        public static readonly Int32 Hidden = 1;
        public static readonly Int32 Starred = 2;
		public static readonly Int32 Color = 3;
		public static readonly Int32 ShowFilesInSubfolders = 4;
        public static readonly Int32 ItemsFiltersStates = 5;
		public static readonly Int32 CloudFolder = 6;
	}
}
