/*
 * Serverless-workspace provider for version feedback contexts that holds no data. Each query
 * answers false, null or an empty sequence, and the two Delete overloads do nothing. Code written
 * against the interface therefore sees a workspace with no feedback.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Teamwork.DataAccess;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IReadOnlyItemVersionFeedbackContextsDataProvider))]
	[Export(typeof(IItemVersionFeedbackContextsDataProvider))]
	internal class ItemVersionFeedbackContextsDataProvider : DummyDataProviderBase<VersionFeedbackContextEntity>, IItemVersionFeedbackContextsDataProvider
	{
	    /// <summary>
	    /// Always false, so no context is ever reported as having comments.
	    /// </summary>
	    public bool HasCommentsForContext (long contextID)
	    {
	        return false;
	    }

	    public VersionFeedbackReplyEntity GetReplyByID (long id)
	    {
	        return null;
	    }

	    public VersionFeedbackCommentEntity GetCommentByID (long id)
	    {
	        return null;
	    }

	    public IEnumerable<VersionFeedbackContextEntity> GetForVersion (long versionID)
	    {
	        return Enumerable.Empty<VersionFeedbackContextEntity> ();
	    }

	    public IEnumerable<VersionFeedbackContextEntity> GetForVersion (long versionID, FeedbackContextType type)
	    {
	        return Enumerable.Empty<VersionFeedbackContextEntity> ();
	    }

	    /// <summary>
	    /// Both Delete overloads leave the entity untouched, and later queries still return empty
	    /// results.
	    /// </summary>
	    public void Delete (VersionFeedbackReplyConnecterPathEntity entity)
	    {
	        
	    }

	    public void Delete (VersionFeedbackCommentConnecterPathEntity entity)
	    {
	        
	    }

	    /// <summary>
	    /// Path lookups ignore the given file or directory and return an empty sequence.
	    /// </summary>
	    public IEnumerable<VersionFeedbackContextEntity> GetContextContainingFilePath (FilePath filePath)
	    {
	        return Enumerable.Empty<VersionFeedbackContextEntity> ();
	    }

	    public IEnumerable<VersionFeedbackContextEntity> GetContextWithElementsFromDirectory (DirectoryPath directoryPath)
	    {
	        return Enumerable.Empty<VersionFeedbackContextEntity>();
	    }
	}
}
