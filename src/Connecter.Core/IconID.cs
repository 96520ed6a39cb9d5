using sybelio;

namespace Connecter
{
	/// <summary>
	/// IconID identifies the icon resource of an Element.<br />
	/// Since it cannot know the available icon resources it is only a value-holding object without any IO control.
	/// </summary>
	public class IconID : ValueObject<IconID>
	{
		/// <summary>
		/// None wraps the empty string.
		/// </summary>
		public static readonly IconID None = new IconID(string.Empty);

		public IconID(string value)
		{
			this.Value = value;
		}

		public string Value { get; private set; }

		protected override bool EqualsCore(IconID other)
		{
			return string.Equals(this.Value, other.Value);
		}

		protected override int GetHashCodeCore()
		{
			return this.Value.GetHashCode();
		}

		public override string ToString()
		{
			return this.Value;
		}

		public static implicit operator string(IconID iconID)
		{
			// A null IconID converts to a null string instead of throwing.
			return iconID == null ? null : iconID.Value;
		}

		/// <summary>
		/// Every string converts, including null and empty ones.
		/// </summary>
		public static implicit operator IconID(string value)
		{
			return new IconID(value);
		}
	}
}
