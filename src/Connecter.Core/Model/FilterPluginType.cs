namespace Connecter.Model
{
	/// <summary>
	/// Where a filter plugin sits in the filter UI.
	/// </summary>
	public enum FilterPluginType
	{
		Main,
		MainSubfilter,
		Additional,
		Search,
		Metadata,
		// 020's name for Metadata: ItemMetadataFiltersMainViewModel lists the groups of this type
		Dynamic = Metadata,
		// the max-file filters
		Runtime,
		// filters the items view pipeline applies in its final stage, after stacking
		Output
	}
}
