/*
 * Wraps MD5 hash text as a value object that compares by content. FromString turns input that
 * StringUtil.IsNullOrEmpty flags into the shared Emtpy instance and otherwise stores the text as
 * given. Comparing two hashes ignores case, and the hash code follows the same rule.
 */
using System;
using sybelio;

namespace Connecter.Cryptography
{
  public sealed class MD5Hash : ValueObject<MD5Hash>, IHash
  {
    public static MD5Hash Emtpy = new MD5Hash(string.Empty);

    private readonly string mValue;

    public static MD5Hash FromString(string value)
    {
      // Null and empty input share the single Emtpy instance instead of creating a new one.
      if (StringUtil.IsNullOrEmpty(value))
      {
        return Emtpy;
      }
      else
      {
        return new MD5Hash(value);
      }     
    }

    public bool IsEmpty
    {
      get { return StringUtil.IsNullOrEmpty(mValue); }
    }

    public HashType Type
    {
      get { return HashTypes.MD5; }
    }

    private MD5Hash(string value)
    {
      mValue = value;
    }

    public bool Equals(string value)
    {
      // This compares against raw text with case-sensitive ordinal rules, so "AB" matches a hash
      // holding "AB" but not one holding "ab".
      return string.Equals(mValue, value);    
    }

    protected override bool EqualsCore(MD5Hash other)
    {
      return string.Equals(mValue, other.mValue, StringComparison.OrdinalIgnoreCase);
    }

    protected override int GetHashCodeCore()
    {
      // Uses the same ignore-case comparer as EqualsCore, so equal hashes give equal hash codes.
      return StringComparer.OrdinalIgnoreCase.GetHashCode(mValue);
    }

    public override string ToString()
    {
      return mValue;
    }

    public static bool operator ==(MD5Hash lhs, string rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(MD5Hash lhs, string rhs)
    {
      return !(lhs == rhs);
    }

    public static bool operator ==(string lhs, MD5Hash rhs)
    {
      // A null hash on the right gives false instead of calling Equals on null.
      return !ReferenceEquals(rhs, null) && rhs.Equals(lhs);
    }

    public static bool operator !=(string lhs, MD5Hash rhs)
    {
      return !(lhs == rhs);
    }
  }
}
