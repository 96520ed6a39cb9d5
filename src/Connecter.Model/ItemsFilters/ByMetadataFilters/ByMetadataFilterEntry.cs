namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
	/// <summary>
	/// Item filter plugin options by metadata
	/// </summary>
	internal class ByMetadataFilterEntry : AdditonalItemsFilterDynamicEntryBase
	{
		#region Fields

		private readonly MetadataFilterBase mFilter;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// The base gets true and false as its two flags, and each entry reports activation changes
		/// back to its owning filter.
		/// </summary>
		public ByMetadataFilterEntry(MetadataFilterBase filter, string name, double orderingPriority)
			: base(true, false)
		{
			mDisplayName = name;
			mFilter = filter;
			OrderingPriority = orderingPriority;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Activate the entry for this instance.
		/// </summary>
		public override void Activate()
		{
			IsActive = true;
			mFilter.ActivateEntries(new IDynamicFilterPluginEntry[] { this });
		}

		/// <summary>
		/// Deactivate the entry for this instance.
		/// </summary>
		/// <returns>true if state has changed.</returns>
		public override bool Deactivate()
		{
			// Returns true only when the entry was active, so the filter is told only on a real
			// change.
			if (IsActive)
			{
				IsActive = false;
				mFilter.DeactivateEntries(new IDynamicFilterPluginEntry[] { this });
				return true;
			}

			return false;
		}

		#endregion Methods
	}

	/// <summary>
	/// Carries the range a filter compares against; CreateFilter casts entries to this type, so
	/// every entry of a filter must use the same T.
	/// </summary>
	internal class ByMetadataFilterEntry<T>:ByMetadataFilterEntry
	{
		#region Properties

		public T Data { get; private set; }

		#endregion Properties

		#region Constructors

		public ByMetadataFilterEntry(MetadataFilterBase filter, string name, double orderingPriority, T data)
			: base(filter, name, orderingPriority)
		{
			Data = data;
		}
		#endregion

	}

}
