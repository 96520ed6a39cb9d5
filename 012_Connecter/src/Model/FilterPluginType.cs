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
		// filters built at run time from the items (by type, by previews, sub-filters); 020 lists these
		Dynamic,
		// the max-file filters
		Runtime,
		// filters the items view pipeline applies in its final stage, after stacking
		Output
	}
}
