/*
 * Serverless-workspace provider for version comments that holds no data. A lookup by Guid always
 * gives null, and the comment list for any version is always empty, so callers must handle both.
 */
using System;
using System.Collections.Generic;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.DataAccess.ServerlessWorkspace;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IReadOnlyItemVersionCommentsDataProvider))]
	[Export(typeof(IItemVersionCommentsDataProvider))]
	internal class ItemVersionCommentsDataProvider : DummyDataProviderBase<VersionCommentEntity>, IItemVersionCommentsDataProvider
	{
	    /// <summary>
	    /// Null here means no comment, whatever the guid.
	    /// </summary>
	    public VersionCommentEntity GetByGuid (Guid guid)
	    {
	        return null;
	    }

	    public IEnumerable<VersionCommentEntity> GetCommentsForVersionWithID (long versionID)
	    {
	        return Enumerable.Empty<VersionCommentEntity>();
	    }
	}
}
