/*
 * Declares a market by its name and website.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
	public interface IMarket
	{
		string Name { get; }
		string Website { get; }
	}
}
