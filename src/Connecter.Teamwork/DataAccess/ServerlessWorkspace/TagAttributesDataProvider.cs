/*
 * Presents one tag-attribute provider that splits its work between a local store and a shared
 * store. Each operation on a single key (find, add, add-or-update, delete) goes to exactly one
 * store, chosen by asking TagAttributesRoute where that key belongs. Collection queries and
 * cleanups ask both stores and join the results, local first. Lifecycle calls from the workspace
 * context are passed on to both stores, always local before shared. Export is marked NonShared, so
 * each MEF import gets a fresh instance with its own pair of stores.
 */
using System;
using System.Collections.Generic;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	[Export(typeof(ITagAttributesDataProvider))]
	[Export(typeof(IReadOnlyTagAttributesDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	class TagAttributesDataProvider : ITeamworkWorkspaceDataProvider, ITagAttributesDataProvider
	{
		#region Private members

		/// <summary>
		/// Receives every key whose route is not Shared, whatever other destination the route
		/// reports.
		/// </summary>
		readonly TagAttributesDataProviderBase mLocalAttributesProvider;
		/// <summary>
		/// Receives only keys that TagAttributesRoute maps to Shared.
		/// </summary>
		readonly TagAttributesDataProviderBase mSharedAttributesProvider;
		#endregion

		public TagAttributesDataProvider()
		{
			this.mLocalAttributesProvider = new LocalTagAttributesDataProvider();
			this.mSharedAttributesProvider = new SharedTagAttributesDataProvider();
		}

		#region ITeamworkWorkspaceDataProvider implementation

		public double SavingChangesOrderingPriority
		{
			get
			{
				return DataProviderSavingChangedOrderingPriorities.TagAttributes;
			}
		}

		/// <summary>
		/// Names both attribute repositories because this class wraps one store for each.
		/// </summary>
		TargetResources ITeamworkWorkspaceDataProvider.TargetResources
		{
			get
			{
				return TargetResources.LocalAndSharedAttributes;
			}
		}

		/// <summary>
		/// Both inner stores get the same context, since later calls may reach either one or both
		/// of them.
		/// </summary>
		void ITeamworkWorkspaceDataProvider.Initialize(IWorkspaceOperationContext workspaceContext)
		{
			mLocalAttributesProvider.Initialize(workspaceContext);
			mSharedAttributesProvider.Initialize(workspaceContext);
		}

		/// <summary>
		/// Saving notifications reach both stores in a fixed order, local then shared, whichever
		/// store actually holds changes.
		/// </summary>
		void ITeamworkWorkspaceDataProvider.SavingChanges()
		{
			mLocalAttributesProvider.SavingChanges();
			mSharedAttributesProvider.SavingChanges();
		}

		void ITeamworkWorkspaceDataProvider.SavingChangesFailed()
		{
			mLocalAttributesProvider.SavingChangesFailed();
			mSharedAttributesProvider.SavingChangesFailed();
		}

		void ITeamworkWorkspaceDataProvider.ChangesSaved()
		{
			mLocalAttributesProvider.ChangesSaved();
			mSharedAttributesProvider.ChangesSaved();
		}

		void ITeamworkWorkspaceDataProvider.DisposingContext()
		{
			mLocalAttributesProvider.DisposingContext();
			mSharedAttributesProvider.DisposingContext();
		}

		#endregion

		#region IReadOnlyTagAttributesDataProvider implementation

		/// <summary>
		/// Builds a new list with local attributes first, then shared ones; nothing is deduplicated
		/// across the two stores.
		/// </summary>
		IEnumerable<TagAttribute> IReadOnlyTagAttributesDataProvider.GetAll()
		{
			var oAttributes = new List<TagAttribute>();
			oAttributes.AddRange(mLocalAttributesProvider.GetAll());
			oAttributes.AddRange(mSharedAttributesProvider.GetAll());
			return oAttributes;
		}

		/// <summary>
		/// The search runs in the routed store only, so the result reflects that store alone.
		/// </summary>
		TagAttribute IReadOnlyTagAttributesDataProvider.FindAttribute(long tagID, int attributeKey)
		{
			if (ShouldRouteToSharedAttributes(attributeKey))
				return mSharedAttributesProvider.FindAttribute(tagID, attributeKey);
			return mLocalAttributesProvider.FindAttribute(tagID, attributeKey);
		}

		/// <summary>
		/// Each store is handed the same guid sequence, so tagGuids is enumerated once per store.
		/// </summary>
		IEnumerable<TagAttribute> IReadOnlyTagAttributesDataProvider.FindAttributesByTagGuids(IEnumerable<Guid> tagGuids)
		{
			var oAttributes = new List<TagAttribute>();
			oAttributes.AddRange(mLocalAttributesProvider.FindAttributesByTagGuids(tagGuids));
			oAttributes.AddRange(mSharedAttributesProvider.FindAttributesByTagGuids(tagGuids));

			return oAttributes;
		}

		#endregion

		#region ITagAttributesDataProvider implementation

		void ITagAttributesDataProvider.Add(TagAttribute attribute)
		{
			AddCore(attribute);
		}

		/// <summary>
		/// Each attribute is routed on its own, so one batch may end up split across both stores.
		/// </summary>
		void ITagAttributesDataProvider.Add(IEnumerable<TagAttribute> entities)
		{
			foreach (var oAttribute in entities)
				AddCore(oAttribute);
		}

		/// <summary>
		/// Only the store chosen for attributeKey is written, so the other store's data is left as
		/// it was.
		/// </summary>
		TagAttribute ITagAttributesDataProvider.AddOrUpdateAttribute(ITag tag, int attributeKey, string value)
		{
			if (ShouldRouteToSharedAttributes(attributeKey))
				return mSharedAttributesProvider.AddOrUpdateAttribute(tag, attributeKey, value);
			return mLocalAttributesProvider.AddOrUpdateAttribute(tag, attributeKey, value);
		}

		IEnumerable<TagAttribute> ITagAttributesDataProvider.DeleteAttributesFromChildren(ITag tag, int attributeKey)
		{
			if (ShouldRouteToSharedAttributes(attributeKey))
				return mSharedAttributesProvider.DeleteAttributesFromChildren(tag, attributeKey);
			return mLocalAttributesProvider.DeleteAttributesFromChildren(tag, attributeKey);
		}

		IEnumerable<TagAttribute> ITagAttributesDataProvider.DeleteAttributes(ITag tag, int attributeKey)
		{
			if (ShouldRouteToSharedAttributes(attributeKey))
				return mSharedAttributesProvider.DeleteAttributes(tag, attributeKey);
			return mLocalAttributesProvider.DeleteAttributes(tag, attributeKey);
		}

		/// <summary>
		/// Cleanup runs in both stores, since one tag can hold keys of either destination; local
		/// removals come first in the list returned.
		/// </summary>
		IEnumerable<TagAttribute> ITagAttributesDataProvider.CleanupAttributes(Guid tagGuid)
		{
			var oAttributes = new List<TagAttribute>();
			oAttributes.AddRange(mLocalAttributesProvider.CleanupAttributes(tagGuid));
			oAttributes.AddRange(mSharedAttributesProvider.CleanupAttributes(tagGuid));

			return oAttributes;
		}

		IEnumerable<TagAttribute> ITagAttributesDataProvider.CleanupAttributes(IEnumerable<ITag> tag)
		{
			var oAttributes = new List<TagAttribute>();
			oAttributes.AddRange(mLocalAttributesProvider.CleanupAttributes(tag));
			oAttributes.AddRange(mSharedAttributesProvider.CleanupAttributes(tag));

			return oAttributes;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Routes by the attribute's own Attribute key, the same rule the key-based methods apply.
		/// </summary>
		void AddCore(TagAttribute attribute)
		{
			if (ShouldRouteToSharedAttributes(attribute.Attribute))
				mSharedAttributesProvider.Add(attribute);
			else
				mLocalAttributesProvider.Add(attribute);
		}

		/// <summary>
		/// Any destination other than Shared counts as local.
		/// </summary>
		bool ShouldRouteToSharedAttributes(int attributeKey)
		{
			return (TagAttributesRoute.Instance.GetDestinationFor(attributeKey) == AttributesDestination.Shared);
		}
		#endregion
	}

}
