/*
 * Identifies a category in workspace events by its GUID string. FromTag copies that GUID from a
 * TagEntity.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public class WorkspaceEventCategoryInfo
	{
		public static WorkspaceEventCategoryInfo FromTag(TagEntity tag)
		{
			return new WorkspaceEventCategoryInfo(tag.Guid);
		}

		public string Guid { get; set; }

		public WorkspaceEventCategoryInfo()
		{

		}

		public WorkspaceEventCategoryInfo(string guid)
		{
			Guid = guid;
		}

	}
}
