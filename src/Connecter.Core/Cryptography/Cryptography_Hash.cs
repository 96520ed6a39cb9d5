/*
 * Represents hash results as immutable value objects for MD5, SHA-1 and SHA-256 that hold a hex
 * string, plus a NotComparableHash placeholder that equals nothing. Generator singletons read a
 * stream through the matching .NET hash algorithm, hex-encode the digest with StringConverter and
 * wrap it through FromString. HashGenerators maps type names, ignoring case, to those generators
 * for callers that hold only a name. Hash values compare with each other ignoring case, but
 * compare with plain strings case-sensitively. HashTypes supplies the shared tags that tie hashes,
 * generators and names together.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Security.Cryptography;
using sybelio;

namespace Connecter.Cryptography
{
	public sealed class MD5Hash : ValueObject<MD5Hash>, IHash
	{
		/// <summary>
		/// Shared instance FromString returns when its input's IsNullOrEmpty check holds, so
		/// callers get this object rather than null.
		/// </summary>
		public static MD5Hash Emtpy = new MD5Hash(string.Empty);

		public static MD5Hash FromString(string value)
		{
			if (value.IsNullOrEmpty()) return Emtpy;

			return new MD5Hash(value);
		}

		public string Value { get; private set; }
		public bool IsEmpty { get { return this.Value.IsNullOrEmpty(); } } // In c# 6.0 this is simpler: Dependent property Property: "public bool IsEmpty => this.Value.IsNullOrEmpty()"
		public HashType Type { get { return HashTypes.MD5; } }

		// NOTE: We don't want nulls, there is a public shared Empty property instead.
		private MD5Hash() { }

		private MD5Hash(string value)
		{
			this.Value = value;
		}

		/// <summary>
		/// Ordinal and case-sensitive: a hash of "AB12" equals "AB12" but not "ab12", although two
		/// MD5Hash values holding those strings are equal under EqualsCore.
		/// </summary>
		public bool Equals(string value)
		{
			return string.Equals(this.Value, value);
		}

		/// <summary>
		/// Case-insensitive ordinal comparison, so digests written in upper- or lower-case hex
		/// compare equal.
		/// </summary>
		protected override bool EqualsCore(MD5Hash other)
		{
			return string.Equals(this.Value, other.Value, System.StringComparison.OrdinalIgnoreCase);
		}

		protected override int GetHashCodeCore()
		{
			// The hash code ignores case, matching equality.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Value);
		}

		public override string ToString()
		{
			return Value;
		}

		public static bool operator ==(MD5Hash lhs, string rhs)
		{
			// Returns false when the hash on the left is null, like the reversed operator.
			return !ReferenceEquals(lhs, null) && lhs.Equals(rhs);
		}

		public static bool operator !=(MD5Hash lhs, string rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Mirrors the operator above so the string can stand on either side; a null hash gives
		/// false for == and therefore true for !=.
		/// </summary>
		public static bool operator ==(string lhs, MD5Hash rhs)
		{
			return !ReferenceEquals(rhs, null) && rhs.Equals(lhs);
		}

		public static bool operator !=(string lhs, MD5Hash rhs)
		{
			return !(lhs == rhs);
		}
	}

	public sealed class NotComparableHash : IHash
	{
		/// <summary>
		/// Single shared instance; since Equals and == never report equality, even this instance
		/// does not equal itself.
		/// </summary>
		public static readonly NotComparableHash Instance = new NotComparableHash();

		public HashType Type { get { return HashTypes.NotComparable; } }
		public bool IsEmpty { get { return false; } }

		private NotComparableHash() { }
		
		public override bool Equals(object obj)
		{
			return false;
		}

		public override int GetHashCode()
		{
			// Every instance hashes to the same constant; with Equals always false, hashed lookups
			// of a NotComparableHash never match.
			return int.MinValue;
		}

		public override string ToString()
		{
			// Renders the type name, "NOT_COMPARABLE".
			return this.Type.Name;
		}

		/// <summary>
		/// Both == and != return false for every pair, so != is not the negation of ==; a test like
		/// h != x gets false here.
		/// </summary>
		public static bool operator ==(NotComparableHash lhs, NotComparableHash rhs) { return false; }
		public static bool operator !=(NotComparableHash lhs, NotComparableHash rhs) { return false; }
		public static bool operator ==(NotComparableHash lhs, string rhs) { return false; }
		public static bool operator !=(NotComparableHash lhs, string rhs) { return false; }
		public static bool operator ==(string lhs, NotComparableHash rhs) { return false; }
		public static bool operator !=(string lhs, NotComparableHash rhs) { return false; }
	}

	public class SHA1Hash : ValueObject<SHA1Hash>, IHash
	{
		public static SHA1Hash Emtpy = new SHA1Hash(string.Empty);

		public static SHA1Hash FromString(string value)
		{
			if (value.IsNullOrEmpty()) return Emtpy;

			return new SHA1Hash(value);
		}

		public string Value { get; private set; }
		public bool IsEmpty { get { return this.Value.IsNullOrEmpty(); } } // In c# 6.0 this is simpler: Dependent property Property: "public bool IsEmpty => this.Value.IsNullOrEmpty()"
		public HashType Type { get { return HashTypes.SHA1; } }

		// NOTE: We don't want nulls, there is a public shared Empty property instead.
		private SHA1Hash() { }

		private SHA1Hash(string value)
		{
			this.Value = value;
		}

		public bool Equals(string value)
		{
			return string.Equals(this.Value, value);
		}

		protected override bool EqualsCore(SHA1Hash other)
		{
			// Upper and lower case hex compare as equal, but the plain-string Equals stays
			// case sensitive.
			return string.Equals(this.Value, other.Value, System.StringComparison.OrdinalIgnoreCase);
		}

		protected override int GetHashCodeCore()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Value);
		}

		public override string ToString()
		{
			return Value;
		}

		public static bool operator ==(SHA1Hash lhs, string rhs)
		{
			return !ReferenceEquals(lhs, null) && lhs.Equals(rhs);
		}

		public static bool operator !=(SHA1Hash lhs, string rhs)
		{
			return !(lhs == rhs);
		}

		public static bool operator ==(string lhs, SHA1Hash rhs)
		{
			return !ReferenceEquals(rhs, null) && rhs.Equals(lhs);
		}
		public static bool operator !=(string lhs, SHA1Hash rhs)
		{
			return !(lhs == rhs);
		}
	}

	public static class HashGenerators
	{
		/// <summary>
		/// Built once in the static constructor and never changed afterwards; keys compare ignoring
		/// case.
		/// </summary>
		private static readonly System.Collections.Immutable.ImmutableDictionary<string, IHashGenerator> mHashTypeNameGeneratorMap;

		public static readonly MD5HashGenerator MD5;
		public static readonly SHA1HashGenerator SHA1;
		public static readonly SHA256HashGenerator SHA256;

		static HashGenerators()
		{
			MD5 = MD5HashGenerator.Instance;
			SHA1 = SHA1HashGenerator.Instance;
			SHA256 = SHA256HashGenerator.Instance;

			// Only MD5, SHA1 and SHA256 are registered; NotComparable has no generator.
			// Builder.Add throws on a duplicate key, so two names differing only in case could not
			// both be added.
			var hashTypeNameGeneratorMap = System.Collections.Immutable.ImmutableDictionary.CreateBuilder<string, IHashGenerator>(StringComparer.OrdinalIgnoreCase);

			hashTypeNameGeneratorMap.Add(HashTypes.MD5.Name, MD5);
			hashTypeNameGeneratorMap.Add(HashTypes.SHA1.Name, SHA1);
			hashTypeNameGeneratorMap.Add(HashTypes.SHA256.Name, SHA256);

			mHashTypeNameGeneratorMap = hashTypeNameGeneratorMap.ToImmutableDictionary();

		}

		/// <summary>
		/// Looks a generator up by name ignoring case: "sha256" returns
		/// SHA256HashGenerator.Instance, while an unregistered name such as "CRC32" returns null
		/// rather than throwing.
		/// </summary>
		public static IHashGenerator GetGeneratorByHashType(string hashTypeName)
		{
			IHashGenerator generator = null;
			mHashTypeNameGeneratorMap.TryGetValue(hashTypeName, out generator);
			return generator;
		}
	}

	public class MD5HashGenerator : IHashGenerator<MD5Hash>, IHashGenerator
	{
		public static readonly MD5HashGenerator Instance = new MD5HashGenerator();

		public HashType HashType { get { return HashTypes.MD5; } }

		public MD5Hash GenerateHash(Stream stream)
		{
			byte[] hashBytes = null;

			using (var md5Provider = new MD5CryptoServiceProvider())
			{
				// ComputeHash reads the stream from its current position to the end and leaves it
				// open; the caller owns and disposes it.
				hashBytes = md5Provider.ComputeHash(stream);
			}

			return MD5Hash.FromString(StringConverter.ByteArrayToHexString(hashBytes));
		}

		/// <summary>
		/// The explicit implementation lets a generator reached through HashGenerators return its
		/// typed hash as IHash.
		/// </summary>
		IHash IHashGenerator.GenerateHash(Stream stream)
		{
			return this.GenerateHash(stream);
		}
	}

	public class SHA1HashGenerator : IHashGenerator<SHA1Hash>, IHashGenerator
	{
		public static readonly SHA1HashGenerator Instance = new SHA1HashGenerator();

		public HashType HashType { get { return HashTypes.SHA1; } }

		public SHA1Hash GenerateHash(Stream stream)
		{
			using (var algo = new SHA1Managed())
			{
				var hash = algo.ComputeHash(stream);
				return SHA1Hash.FromString(StringConverter.ByteArrayToHexString(hash));
			}
		}

		IHash IHashGenerator.GenerateHash(Stream stream)
		{
			return this.GenerateHash(stream);
		}
	}

	public class SHA256HashGenerator : IHashGenerator<SHA256Hash>, IHashGenerator
	{
		public static readonly SHA256HashGenerator Instance = new SHA256HashGenerator();
		public HashType HashType { get { return HashTypes.SHA256; } }

		public SHA256Hash GenerateHash(Stream stream)
		{
			using (var algo = new SHA256Managed())
			{
				var hash = algo.ComputeHash(stream);
				return SHA256Hash.FromString(StringConverter.ByteArrayToHexString(hash));
			}
		}

		IHash IHashGenerator.GenerateHash(Stream stream)
		{
			return this.GenerateHash(stream);
		}
	}

	/// <summary>
	/// Type tag compared by Name with ordinal, case-sensitive equality, unlike the case-insensitive
	/// name lookup in HashGenerators.
	/// </summary>
	public sealed class HashType : ValueObject<HashType>
	{
		public string Name { get; private set; }

		public HashType(string name)
		{
			this.Name = name;
		}

		public override string ToString()
		{
			return this.Name;
		}

		protected override bool EqualsCore(HashType other)
		{
			return string.Equals(this.Name, other.Name);
		}

		protected override int GetHashCodeCore()
		{
			return this.Name.GetHashCode();
		}
	}

	public static class HashTypes
	{
		public static readonly HashType MD5 = new HashType("MD5");
		public static readonly HashType SHA1 = new HashType("SHA1");
		public static readonly HashType SHA256 = new HashType("SHA256");
		public static readonly HashType NotComparable = new HashType("NOT_COMPARABLE");
	}

	public sealed class SHA256Hash : ValueObject<SHA256Hash>, IHash
	{
		public static SHA256Hash Emtpy = new SHA256Hash(string.Empty);

		public static SHA256Hash FromString(string value)
		{
			if (value.IsNullOrEmpty()) return Emtpy;

			return new SHA256Hash(value);
		}

		public string Value { get; private set; }
		public bool IsEmpty { get { return this.Value.IsNullOrEmpty(); } } // In c# 6.0 this is simpler: Dependent property Property: "public bool IsEmpty => this.Value.IsNullOrEmpty()"
		public HashType Type { get { return HashTypes.SHA256; } }

		// NOTE: We don't want nulls, there is a public shared Empty property instead.
		private SHA256Hash () { }

		private SHA256Hash (string value)
		{
			this.Value = value;
		}

		public bool Equals(string value)
		{
			return string.Equals(this.Value, value);
		}

		/// <summary>
		/// Same rule as the MD5 and SHA-1 types: case-insensitive between hashes, case-sensitive in
		/// Equals(string) and the string operators.
		/// </summary>
		protected override bool EqualsCore(SHA256Hash other)
		{
			return string.Equals(this.Value, other.Value, System.StringComparison.OrdinalIgnoreCase);
		}

		protected override int GetHashCodeCore()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Value);
		}

		public override string ToString()
		{
			return Value;
		}

		public static bool operator == (SHA256Hash lhs, string rhs)
		{
			return !ReferenceEquals(lhs, null) && lhs.Equals(rhs);
		}

		public static bool operator != (SHA256Hash lhs, string rhs)
		{
			return !(lhs == rhs);
		}

		public static bool operator == (string lhs, SHA256Hash rhs)
		{
			return !ReferenceEquals(rhs, null) && rhs.Equals(lhs);
		}

		public static bool operator != (string lhs, SHA256Hash rhs)
		{
			return !(lhs == rhs);
		}
	}

	public static class IHashExtensions
	{
		public static bool IsNullOrEmpty(this IHash hash)
		{
			// Compares the interface reference, so the hash classes' operator overloads play no
			// part; the shared Emtpy instances count as empty through IsEmpty.
			return hash == null || hash.IsEmpty;
		}

		public static bool IsNotNullOrEmpty(this IHash hash)
		{
			return !IsNullOrEmpty(hash);
		}

		public static byte[] ToBytes(this IHash hash)
		{
			// Parses the hex text back into digest bytes: a 64-character SHA-256 string gives 32
			// bytes, whose Base64 form below is 44 characters.
			return StringConverter.HexStringToByteArray(hash.ToString());
		}

		public static string ToBase64String(this IHash hash)
		{
			return Convert.ToBase64String(hash.ToBytes());
		}
	}
}
