/*
 * Classifies SubstanceIOType values for the metadata and input code: scalar float and int, their
 * vectors of 2 to 4 components, string, image and font. It also gives each type's component count
 * and says which float vectors can hold a colour. Each test is a plain switch or equality check,
 * so a type these methods do not list counts as a non-vector with one component.
 */
namespace Sybelio.FileFormats.Substance
{
	public static class SubstanceIOTypeExtensions
	{
		/// <summary>
		/// True only for the six float and int vector types.
		/// </summary>
		public static bool IsVector(this SubstanceIOType type)
		{
			return type.IsFloatVector() || type.IsIntVector();
		}

		public static bool IsFloat(this SubstanceIOType type)
		{
			switch (type)
			{			
				case SubstanceIOType.Float:
				return true;

				default:
				return false;
			}
		}

		public static bool IsFloatVector(this SubstanceIOType type)
		{
			switch (type)
			{	
				case SubstanceIOType.Float2:
				case SubstanceIOType.Float3:
				case SubstanceIOType.Float4:
				return true;

				default:
				return false;
			}
		}

		public static bool IsInt(this SubstanceIOType type)
		{
			switch (type)
			{			
				case SubstanceIOType.Integer:
				return true;

				default:
				return false;
			}
		}

		public static bool IsIntVector(this SubstanceIOType type)
		{
			switch (type)
			{	
				case SubstanceIOType.Integer2:
				case SubstanceIOType.Integer3:
				case SubstanceIOType.Integer4:
				return true;

				default:
				return false;
			}
		}

		public static bool IsFloatOrFloatVector(this SubstanceIOType type)
		{
			return type.IsFloat() || type.IsFloatVector();
		}

		public static bool IsIntOrIntVector(this SubstanceIOType type)
		{
			return type.IsInt() || type.IsIntVector();
		}

		/// <summary>
		/// Only Float3 and Float4 pass; Float2 and every integer vector never represent a colour.
		/// </summary>
		public static bool CanRepresentColor(this SubstanceIOType type)
		{
			return type.IsFloatVector() && type.ComponentsCount() > 2;
		}

		public static bool IsRGBColor(this SubstanceIOType type)
		{
			return type.IsFloatVector() && type.ComponentsCount() == 3;
		}

		public static bool IsRGBAColor(this SubstanceIOType type)
		{
			return type.IsFloatVector() && type.ComponentsCount() == 4;
		}

		public static bool IsString(this SubstanceIOType type)
		{
			return type == SubstanceIOType.String;
		}

		public static bool IsImage(this SubstanceIOType type)
		{
			return type == SubstanceIOType.Image;
		}

		public static bool IsFont(this SubstanceIOType type)
		{
			return type == SubstanceIOType.Font;
		}

		/// <summary>
		/// Every type not listed here, including the scalars, String, Image and Font, counts as one
		/// component. That is why the parsers treat those types as a single value.
		/// </summary>
		public static int ComponentsCount(this SubstanceIOType type)
		{
			switch (type)
			{		
				case SubstanceIOType.Float2:
				return 2;

				case SubstanceIOType.Float3:
				return 3;

				case SubstanceIOType.Float4:
				return 4;

				case SubstanceIOType.Integer2:
				return 2;

				case SubstanceIOType.Integer3:
				return 3;

				case SubstanceIOType.Integer4:
				return 4;

				default:
				return 1;
			}
		}
    }
}
