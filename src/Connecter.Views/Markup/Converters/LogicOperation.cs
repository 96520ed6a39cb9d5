namespace Connecter.Markup.Converters
{
	/// <summary>
	/// How <see cref="LogicalMultiConverter"/> combines its bound booleans.
	/// </summary>
	public enum LogicOperation
	{
		And,
		Or
	}
}
