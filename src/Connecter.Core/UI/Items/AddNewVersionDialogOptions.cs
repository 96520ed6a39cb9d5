/*
 * Describes how an add-version dialog should open: one of three modes, plus the data that mode
 * needs. The static factories pick the mode and fill exactly one data collection, so the other two
 * stay null. Overloads without a description pass string.Empty. Statuses stays an empty sequence
 * unless a factory supplies one. Items and NewVersionOrVariantContentSourcePairs read whichever
 * collection Mode selects, while reading a data property that belongs to another mode yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Threading;


namespace Connecter.UI.Items
{
	public class AddNewVersionDialogOptions
	{	
		/// <summary>
		/// Every ForNewVersion overload ends in one of the two that construct the object. Missing
		/// arguments are filled with string.Empty, and a single pair is wrapped in a one-element
		/// array.
		/// </summary>
		public static AddNewVersionDialogOptions ForNewVersion(ItemNewVersionContentSourcePair item, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVersion(item, string.Empty, navigationOptions);
		}

		public static AddNewVersionDialogOptions ForNewVersion(ItemNewVersionContentSourcePair item, string initialDescription, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVersion(new[] { item }, initialDescription, navigationOptions);
		}
		
		public static AddNewVersionDialogOptions ForNewVersion(IEnumerable<ItemNewVersionContentSourcePair> items, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVersion(items, string.Empty, navigationOptions);
		}
		
		public static AddNewVersionDialogOptions ForNewVersion(IEnumerable<ItemNewVersionContentSourcePair> items, IEnumerable<Status> statuses, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVersion(items, string.Empty, statuses, navigationOptions);
		}

		public static AddNewVersionDialogOptions ForNewVersion(IEnumerable<ItemNewVersionContentSourcePair> items, string initialDescription, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return new AddNewVersionDialogOptions(AddNewVersionDialogMode.AddNewVersion, initialDescription, navigationOptions) { AddNewVersionData = items };
		}

		public static AddNewVersionDialogOptions ForNewVersion(IEnumerable<ItemNewVersionContentSourcePair> items, string initialDescription, IEnumerable<Status> statuses, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return new AddNewVersionDialogOptions(AddNewVersionDialogMode.AddNewVersion, initialDescription, navigationOptions) { AddNewVersionData = items, Statuses = statuses };
		}

		public static AddNewVersionDialogOptions ForRollbackToVersion(IBaseItem item, IVersionDetails version)
		{
			return ForRollbackToVersion(item, version, string.Empty);
		}

		public static AddNewVersionDialogOptions ForRollbackToVersion(IBaseItem item, IVersionDetails version, string initialDescription)
		{
			// Rollback ignores any caller navigation choice: history navigation is always
			// disabled. The single item and version become one ItemRollbackToRevisionData.
			return new AddNewVersionDialogOptions(AddNewVersionDialogMode.RollbackToVersion, initialDescription, AddNewVersionDialogNavigationOptions.DontAllowVersionHistoryNavigation) { RollbackToVersionData = new[] { new ItemRollbackToRevisionData(item, version) } };
		}

		public static AddNewVersionDialogOptions ForNewVariant(IBaseItem item, IVersionDetails versionDetails, AddNewVersionContentSource contentSource, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVariant(item, versionDetails, contentSource, string.Empty, navigationOptions);
		}

		public static AddNewVersionDialogOptions ForNewVariant(IBaseItem item, IVersionDetails versionDetails, AddNewVersionContentSource contentSource, string initialDescription, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return new AddNewVersionDialogOptions(AddNewVersionDialogMode.AddNewVariant, initialDescription, navigationOptions) { AddNewVariantData = new[] { new ItemNewVariantContentSourcePair(item, versionDetails, contentSource) } };
		}

		public static AddNewVersionDialogOptions ForNewVariant(IEnumerable<ItemNewVariantContentSourcePair> addNewVariantData, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return ForNewVariant(addNewVariantData, string.Empty, navigationOptions);
		}

		public static AddNewVersionDialogOptions ForNewVariant(IEnumerable<ItemNewVariantContentSourcePair> addNewVariantData, string initialDescription, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			return new AddNewVersionDialogOptions(AddNewVersionDialogMode.AddNewVariant, initialDescription, navigationOptions) { AddNewVariantData = addNewVariantData };
		}
		
		/// <summary>
		/// Each case projects Item from the collection that the Mode's factory filled, so no null
		/// collection is read. A Mode outside the three cases throws NotSupportedException. The
		/// Select is lazy and runs again on each enumeration.
		/// </summary>
		public IEnumerable<IBaseItem> Items
		{
			get
			{
				switch (Mode)
				{
					case AddNewVersionDialogMode.AddNewVersion:
						return AddNewVersionData.Select(d => d.Item);

					case AddNewVersionDialogMode.AddNewVariant:
						return AddNewVariantData.Select(d => d.Item);

					case AddNewVersionDialogMode.RollbackToVersion:
						return RollbackToVersionData.Select(d => d.Item);

					default:
						throw new NotSupportedException("Mode is not supported");
				}
			}
		}
		
		/// <summary>
		/// Count enumerates the whole sequence: two items give false, and so does an empty
		/// sequence.
		/// </summary>
		public bool HasSingleItemOnly
		{
			get { return Items.Count() == 1; }
		}

		/// <summary>
		/// Both pair collections are returned as the shared base type through IEnumerable
		/// covariance. Rollback mode yields an empty sequence here, whereas Items throws for
		/// unknown modes.
		/// </summary>
		public IEnumerable<NewVersionOrVariantContentSourcePairBase> NewVersionOrVariantContentSourcePairs
		{
			get
			{
				switch (Mode)
				{
					case AddNewVersionDialogMode.AddNewVersion:
						return AddNewVersionData;

					case AddNewVersionDialogMode.AddNewVariant:
						return AddNewVariantData;

					default:
						return Enumerable.Empty<NewVersionOrVariantContentSourcePairBase>();
				}
			}
		}

		/// <summary>
		/// The factories assign only the property that matches Mode; the other two remain null.
		/// </summary>
		public IEnumerable<ItemNewVersionContentSourcePair> AddNewVersionData { get; private set; }
		public IEnumerable<ItemRollbackToRevisionData> RollbackToVersionData { get; private set; }
		public IEnumerable<ItemNewVariantContentSourcePair> AddNewVariantData { get; private set; }
		public AddNewVersionDialogMode Mode { get; private set; }
		public String InitialDescription { get; private set; }
		public IEnumerable<Status> Statuses { get; private set; }
		public AddNewVersionDialogNavigationOptions NavigationOptions { get; private set; }
		

		/// <summary>
		/// The constructor is private, so instances come only from the factories. Their object
		/// initializers run after this body, so a supplied Statuses replaces the empty default.
		/// </summary>
		private AddNewVersionDialogOptions(AddNewVersionDialogMode mode, string initialDescription, AddNewVersionDialogNavigationOptions navigationOptions)
		{
			this.Mode = mode;
			this.InitialDescription = initialDescription;
			this.Statuses = Enumerable.Empty<Status>();
			this.NavigationOptions = navigationOptions;
		}
	}
}
