/*
 * Kinds of markup shape; None is 0 and therefore the enum's default value.
 */
namespace Connecter.Components.Feedback
{
	public enum MarkupType
	{
		None,

		Line,
		Rectangle,
		Ellipse,
		FreeForm,
		Arrow,
		SquareMarker,
		Polyline,
		RoundMarker
	}
}
