/*
 * Describes a new preview by its GUID string and full path. FromEntity reads both values from a
 * PreviewEntity, and FromEntities maps a sequence eagerly into an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public sealed class NewPreviewInfo
	{
		public static NewPreviewInfo FromEntity(PreviewEntity entity)
		{
			return new NewPreviewInfo(entity.Guid, entity.GetFullPath());
		}

		public static NewPreviewInfo[] FromEntities(IEnumerable<PreviewEntity> entities)
		{
			return entities.Select(e => FromEntity(e)).ToArray();
		}

		public string Guid { get; private set; }
		public string FullPath { get; private set; }

		public NewPreviewInfo(Guid guid, string fullPath)
		{
			// Stored in the Guid's default ToString form, so callers receive a string rather than
			// a Guid.
			Guid = guid.ToString();
			FullPath = fullPath;
		}
	}
}
