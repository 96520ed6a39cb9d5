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
		Metadata
	}
}
