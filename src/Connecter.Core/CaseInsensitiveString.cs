using System;

namespace Connecter
{
    /// <summary>
    /// An immutable string whose equality and hash code ignore case (ordinal, culture-free).
    /// </summary>
    public sealed class CaseInsensitiveString : IEquatable<CaseInsensitiveString>
    {
        public static CaseInsensitiveString Create(string value)
        {
            return new CaseInsensitiveString(value);
        }

        public string Value { get; private set; }

        private CaseInsensitiveString(string value)
        {
            Value = value;
        }

        public bool Equals(CaseInsensitiveString other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CaseInsensitiveString);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
