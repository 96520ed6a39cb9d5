/*
 * Holds a password as a plain value plus its encrypted form, both fixed at construction. Equality
 * and hashing use only Value, so two instances with the same Value but different encrypted strings
 * count as equal.
 */
using System;
using sybelio;

namespace Connecter.Security
{
	public sealed class Password : ValueObject<Password>
	{
		public Password(string encryptedPasswordString, string passwordString)
		{
			// A null or empty encrypted string is rejected with an ArgumentException.
			if (string.IsNullOrEmpty(encryptedPasswordString))
				throw new ArgumentException("encryptedPasswordString cannot be null");

			if (string.IsNullOrEmpty(encryptedPasswordString))
				throw new ArgumentException("value cannot be null");

			this.Value = passwordString;
			this.EncryptedValue = encryptedPasswordString;
		}

		public string Value { get; private set; }
		public string EncryptedValue { get; private set; }
		protected override bool EqualsCore(Password other)
		{
			return string.Equals(this.Value, other.Value);
		}

		protected override int GetHashCodeCore()
		{
			// A null Value hashes to zero.
			return Value != null ? Value.GetHashCode() : 0;
		}
	}
}
