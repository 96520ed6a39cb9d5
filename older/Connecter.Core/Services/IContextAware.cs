namespace Connecter.Services
{
	/// <summary>
	/// Indicate a component which can be initialized from parameters
	/// </summary>
	public interface IContextAware
	{
		/// <summary>
		/// Receives the context object passed in at creation.
		/// </summary>
		void InjectContext(object context);
	}
}
