/*
 * Describes an item in workspace events by its GUID and full path. FromItem and FromItems copy
 * both values from ItemEntity objects. FromItems builds an array eagerly, so the entities are read
 * at call time, not when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public class WorkspaceEventItemInfo
	{
		public static WorkspaceEventItemInfo FromItem(ItemEntity item)
		{
			return new WorkspaceEventItemInfo(item.Guid, item.FullPath);
		}

		public static IEnumerable<WorkspaceEventItemInfo> FromItems(IEnumerable<ItemEntity> items)
		{
			return items.Select(i => new WorkspaceEventItemInfo(i.Guid, i.FullPath)).ToArray();
		}

		public string Guid { get; set; }
		public string FullPath { get; set; }

		public WorkspaceEventItemInfo()
		{

		}

		public WorkspaceEventItemInfo(string guid, string fullPath)
		{
			Guid = guid;
			FullPath = fullPath;
		}

	}
}
