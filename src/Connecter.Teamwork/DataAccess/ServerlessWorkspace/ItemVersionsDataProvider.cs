/*
 * Serverless-workspace provider for item versions that keeps no version history. Every lookup
 * returns null, false, zero or an empty sequence, and the delete methods do nothing, whether an
 * item is named by long ID or by Guid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IReadOnlyItemVersionsDataProvider))]
	[Export(typeof(IItemVersionsDataProvider))]
	internal class ItemVersionsDataProvider : DummyDataProviderBase<VersionEntity>, IItemVersionsDataProvider
	{
        /// <summary>
        /// Both Has checks answer false, so an item or repository never appears versioned.
        /// </summary>
        public bool HasVersionsForItem (long itemID)
        {
            return false;
        }
        
        public bool HasVersionsForRepository (DirectoryPath directoryPath)
        {
            return false;
        }

        public System.Collections.Generic.IEnumerable<VersionDetails> GetAllVersionDetails ()
	    {
	        return Enumerable.Empty<VersionDetails> ();
	    }
        
        /// <summary>
        /// Neither DeleteVersionsForItem overload touches the store; removal by ID or by Guid is a
        /// no-op.
        /// </summary>
        public void DeleteVersionsForItem (long itemID)
    	{
    	    
    	}
    	
    	public void DeleteVersionsForItem (Guid itemGuid)
    	{
    	    
    	}

	    public System.Collections.Generic.IEnumerable<long> GetIDsForVersionedItems ()
	    {
	        return Enumerable.Empty<long>();
	    }

	    public IEnumerable<VersionEntity> GetVersionsForItem (long itemID)
	    {
	        return Enumerable.Empty<VersionEntity>();
	    }

	    public IEnumerable<VersionEntity> GetVersionsForItem (Guid itemGuid)
	    {
	        return Enumerable.Empty<VersionEntity>();
	    }

	    /// <summary>
	    /// The single-version lookups by ID, Guid or version number, and the registry lookup, all
	    /// return null, so callers must test for it.
	    /// </summary>
	    public VersionEntity GetVersionByID (long id)
	    {
	        return null;
	    }

	    public VersionEntity GetVersionByGuid (Guid guid)
	    {
	        return null;
	    }

	    public VersionEntity GetVersion (long iD, int versionNumber)
	    {
	        return null;
	    }

	    public IVersionActivityRegistry GetRegistryByVersionGuid (Guid versionGuid)
	    {
	        return null;
	    }

	    public IEnumerable<VersionActivityEntity> GetActivityHistory (long versionID)
	    {
	        return Enumerable.Empty<VersionActivityEntity>();
	    }

	    public void Delete (VersionStatusEntity statusEntity)
	    {
	        
	    }

	    public void Delete (VersionVariantEntity variantEntity)
	    {
	        
	    }

	    /// <summary>
	    /// Zero variants for any version, matching the empty version lists above.
	    /// </summary>
	    public int GetVariantsCount (long versionID)
	    {
	        return 0;
	    }
	}
}
