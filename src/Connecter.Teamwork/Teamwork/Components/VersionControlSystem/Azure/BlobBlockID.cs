/*
 * Produces the block identifiers used when a blob is uploaded as a list of blocks. Each ID is the
 * Base64 text of ASCII "BlockId" plus a seven-digit zero-padded sequence number. Azure requires
 * every block ID of one blob to have the same length. IDs compare equal by their encoded Value
 * alone.
 */
using System.Collections.Generic;
using System.Text;
using sybelio;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    internal class BlobBlockID : ValueObject<BlobBlockID>
    {
        public static IReadOnlyList<BlobBlockID> GenerateIDsForBlocksCount(int count)
        {
            var ids = new List<BlobBlockID>();
            // A count of zero or less yields an empty list. Otherwise the IDs are numbered 0 to
            // count-1 in order.
            for (int i = 0; i < count; i++)
            {
                ids.Add(Create(i));
            }
            return ids;
        }

        public static BlobBlockID Create(int sequentialNumber)
        {
            // Example: 12 formats as "BlockId0000012", and those 14 ASCII bytes are then
            // Base64-encoded.
            return new BlobBlockID(System.Convert.ToBase64String(Encoding.ASCII.GetBytes($"BlockId{sequentialNumber.ToString("0000000")}")), sequentialNumber);
        }

        public string Value { get; private set; }

        public int SequentialNumber { get; private set; }

        public BlobBlockID(string value, int sequentialNumber)
        {
            Value = value;
            SequentialNumber = sequentialNumber;
        }

        public BlobBlockID GetNextBlockID()
        {
            return Create(SequentialNumber + 1);
        }

        public override string ToString()
        {
            return Value;
        }

        protected override bool EqualsCore(BlobBlockID other)
        {
            // SequentialNumber is ignored, so equality and hashing both rest on Value only.
            return string.Equals(Value, other.Value);
        }

        protected override int GetHashCodeCore()
        {
            return Value.GetHashCode(); 
        }
    }
}
