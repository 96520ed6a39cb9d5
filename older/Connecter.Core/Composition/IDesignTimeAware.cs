namespace Connecter.Composition
{
	/// <summary>
	/// Since MEF doesn't have a design time container yet we need a mechnaism to provide the component 
	/// the ability to identify if it is resolved in a design time container context
	/// </summary>
	public interface IDesignTimeAware
    {
		/// <summary>
		/// Contract to indicate the design time container has performed its initiazation
		/// </summary>
		void DesignTimeInitialization();
	}
}
