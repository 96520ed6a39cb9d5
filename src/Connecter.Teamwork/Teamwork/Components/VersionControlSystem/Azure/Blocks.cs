/*
 * Wraps blob block IDs into a list of entries, each tagged as one of three kinds: Committed,
 * Uncommitted or Latest. Each factory method gives every ID in its input the same kind, while the
 * public constructor accepts any mix of entry kinds. An entry's text form is its block ID's value
 * alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    /// <summary>
    /// Implements only the non-generic IEnumerable, so enumerating yields entries typed as object.
    /// </summary>
    class BlockList : IEnumerable
    {
        private readonly IEnumerable<BlockListEntry> mBlocks;

        public static BlockList Commited(IEnumerable<BlobBlockID> blockIDs)
        {
            // ToArray reads the ID sequence once, here, so later changes to the source do not
            // reach this list.
            return new BlockList(blockIDs.Select(id => new Committed(id)).ToArray());
        }

        public static BlockList Uncommited(IEnumerable<BlobBlockID> blockIDs)
        {
            return new BlockList(blockIDs.Select(id => new Uncommitted(id)).ToArray());
        }

        public static BlockList Latest(IEnumerable<BlobBlockID> blockIDs)
        {
            return new BlockList(blockIDs.Select(id => new Latest(id)).ToArray());
        }

        /// <summary>
        /// Stores the sequence as given without copying, so a lazy sequence passed here is
        /// re-evaluated on every enumeration.
        /// </summary>
        public BlockList(IEnumerable<BlockListEntry> blocks)
        {
            mBlocks = blocks;
        }

        public IEnumerator GetEnumerator()
        {
            return mBlocks.GetEnumerator();
        }
    }

    abstract class BlockListEntry : IValueObject
    {
        public BlobBlockID BlockID
        {
            get;
            private set;
        }

        public BlockListEntry(BlobBlockID blockID)
        {
            BlockID = blockID;
        }

        public override string ToString()
        {
            // The entry's kind is not part of this text; a Committed and a Latest entry with one
            // ID print the same.
            return BlockID.Value;
        }
    }

    class Committed : BlockListEntry
    {
        public Committed(BlobBlockID blockID) : base(blockID) 
        {
        }
    }

    class Uncommitted : BlockListEntry
    {
        public Uncommitted(BlobBlockID blockID) : base(blockID)
        {
        }
    }

    class Latest : BlockListEntry
    {
        public Latest(BlobBlockID blockID) : base(blockID)
        {
        }
    }
}
