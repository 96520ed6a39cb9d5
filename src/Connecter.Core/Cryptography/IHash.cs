using System;

namespace Connecter.Cryptography
{
    /// <summary>
    /// IsEmpty lets callers tell apart a hash that holds no value from a real one.
    /// </summary>
    public interface IHash
    {
        HashType Type { get; }

        Boolean IsEmpty { get; }

        String ToString();
    }
}
