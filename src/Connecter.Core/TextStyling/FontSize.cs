using sybelio;
using System;

namespace Connecter.TextStyling
{
	/// <summary>
	/// Text font size.
	/// </summary>
	public class FontSize : ValueObject<FontSize>
	{
		/// <summary>
		/// Create a new font size.
		/// </summary>
		public static FontSize
		Create(double value) { return new FontSize(value); }
		/// <summary>
		/// Value of the font size.
		/// </summary>
		public double
		Value { get; private set; }

		/// <summary>
		/// Create a font size.
		/// </summary>
		/// <param name="value">Value of the font size.</param>
		public
		FontSize(double value) { Value = value; }
		/// <summary>
		/// Exact double comparison, so 12.0 and 12.0000001 are different sizes.
		/// </summary>
		protected override bool EqualsCore(FontSize other) { return (Value == other.Value); }
		/// <summary>
		/// Hashes the same Value that EqualsCore compares, so equal sizes land in the same hash
		/// bucket.
		/// </summary>
		protected override int GetHashCodeCore() { return (Value.GetHashCode()); }
		/// <summary>
		/// Formats with the current culture, so 10.5 may show as "10,5".
		/// </summary>
		public override string ToString() { return (Value.ToString()); }

		/// <summary>
		/// Convert to a double.
		/// </summary>
		/// <param name="fontSize">Font size to convert.</param>
		/// <returns>Value of the font size.</returns>
		public static implicit operator double(FontSize fontSize) {
			// Dereferences the argument, so converting a null FontSize to double throws
			// NullReferenceException.
			return (fontSize.Value);
		}
		/// <summary>
		/// Convert from a double.
		/// </summary>
		/// <param name="value">Value to convert.</param>
		/// <returns>Font size with the value.</returns>
		public static implicit operator FontSize(double value) {
			return (new FontSize(value));
		}

		/// <summary>
		/// No font size.
		/// </summary>
		public static FontSize
		None = new FontSize(0);
	}
}
