/*
 * Holds SHA1 hash text with the same value-object rules as MD5Hash. Type reports HashTypes.SHA1,
 * and null or empty input maps to the shared Emtpy instance.
 */
using sybelio;

namespace Connecter.Cryptography
{
  public class SHA1Hash : ValueObject<SHA1Hash>, IHash
  {
    public static SHA1Hash Emtpy = new SHA1Hash(string.Empty);

    private readonly string mValue;

    public static SHA1Hash FromString(string value)
    {
      if (StringUtil.IsNullOrEmpty(value))
      {
        return Emtpy;
      }
      else
      {
        return new SHA1Hash(value);
      }
    }

    public bool IsEmpty
    {
      get { return StringUtil.IsNullOrEmpty(mValue); }
    }

    public HashType Type
    {
      get { return HashTypes.SHA1; }
    }

    private SHA1Hash(string value)
    {
      mValue = value;
    }

    public bool Equals(string value)
    {
      // Ordinal and case-sensitive, unlike EqualsCore, so text that differs only in letter case
      // does not match.
      return string.Equals(mValue, value);
    }

    protected override bool EqualsCore(SHA1Hash other)
    {
      // Hashes whose text differs only in case, such as "ab" and "AB", count as equal here.
      return string.Equals(mValue, other.mValue, System.StringComparison.OrdinalIgnoreCase);
    }

    protected override int GetHashCodeCore()
    {
      // Matches the ignore-case rule in EqualsCore, so equal hashes give equal hash codes.
      return System.StringComparer.OrdinalIgnoreCase.GetHashCode(mValue);
    }

    public override string ToString()
    {
      return mValue;
    }

    public static bool operator ==(SHA1Hash lhs, string rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(SHA1Hash lhs, string rhs)
    {
      return !(lhs == rhs);
    }

    public static bool operator ==(string lhs, SHA1Hash rhs)
    {
      // Checks rhs for null first, so a null hash compared with any string gives false.
      return !ReferenceEquals(rhs, null) && rhs.Equals(lhs);
    }

    public static bool operator !=(string lhs, SHA1Hash rhs)
    {
      return !(lhs == rhs);
    }  
  }
}
