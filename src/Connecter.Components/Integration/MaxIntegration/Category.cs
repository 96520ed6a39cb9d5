/*
 * Category reference sent in a message, identified only by its ID.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	public class Category
	{
		public string? ID { get; set; }
	}
}
