/*
 * Sort keys for markup properties; being doubles, a key such as 1.5 fits between two others.
 */
namespace Connecter.Components.Feedback
{
	public static class MarkupPropertyOrderings
	{
		public const double FillColor = 1.0;
		public const double LineColor = 2.0;
		public const double LineWidth = 3.0;
	}
}
