/*
 * Clones every attribute onto a new directory path. Select is lazy, so each enumeration of the
 * result builds fresh clones.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public static class RepositoryAttributesCollectionsExtensions
	{
		public static IEnumerable<RepositoryAttribute> Clone (this IEnumerable<RepositoryAttribute> attributes, DirectoryPath newPath)
		{
			return attributes.Select (a => a.Clone (newPath));
		}
	}
}
