/*
 * Base for a feedback context entity: the context is kept as JSON in Context, with its type and
 * guid stored alongside, and the entity owns a list of comments. When a file or folder is moved,
 * the context's own file path is rewritten only for external-image contexts, while the connecter
 * paths of all comments and replies, gathered by the subclass, are updated for every context type.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.Components.Feedback
{
    public abstract class FeedbackContextEntityBase<TComment> : WorkspaceEntityBase
    {
        public long ID { get; set; }
        public Guid Guid { get; set; }
        public FeedbackContextType Type { get; set; }
        public string Context { get; set; }

        public IList<TComment> Comments { get; private set; }

        public static string SerializeContext(IFeedbackContext context)
        {
            return JSONSerializer.Instance.SerializeToString(context);
        }

        public FeedbackContextEntityBase()
        {
            Comments = new List<TComment>();
        }

        public void UpdateFilePaths(FilePath oldFilePath, FilePath newFilePath)
        {
            // The lambda returns null when the image is a different file, which tells
            // UpdateIfExternalImageContext to leave Context as it is.
            UpdateIfExternalImageContext(
                context => context.ContextSource.AsExternalAssetFeedbackContextSource().FilePath == oldFilePath
                    ? context.WithFilePath(newFilePath) : null);

            foreach (var connecterPath in EnumerateAllConnecterPaths())
            {
                connecterPath.UpdateFilePath(oldFilePath, newFilePath);
            }
        }

        /// <summary>
        /// For a folder move, any external image inside the old folder, subfolders included, is
        /// moved to the same place below the new folder, and every link gets the same folder update.
        /// </summary>
        public void UpdateExternalImageDirectoryPath(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            UpdateIfExternalImageContext(
                context => context.ContextSource.AsExternalAssetFeedbackContextSource().FilePath.IsContainedInDirectory(oldDirectoryPath, true)
                    ? context.WithFilePath(context.ContextSource.AsExternalAssetFeedbackContextSource().FilePath.ReplaceDirectory(oldDirectoryPath, newDirectoryPath)) : null);

            foreach (var connecterPath in EnumerateAllConnecterPaths())
            {
                connecterPath.UpdateDirectoryPath(oldDirectoryPath, newDirectoryPath);
            }
        }

        public IFeedbackContext ToFeedbackContext()
        {
            // ID and guid come from the entity's own columns, not from the JSON; the cast requires
            // the deserialized object to derive from FeedbackContextBase, or it throws
            // InvalidCastException.
            var context = JSONSerializer.Instance.DeserializeFromString<IFeedbackContext>(Context);
            ((FeedbackContextBase)context).InitializeID(ID, Guid);
            return context;
        }

        private void UpdateIfExternalImageContext(Func<ExternalImageFeedbackContext, ExternalImageFeedbackContext> action)
        {
            // Other context types are left untouched here; the callers still update their
            // connecter paths afterwards.
            if (Type != FeedbackContextType.ExternalImage)
            {
                return;
            }

            // The cast relies on Type matching the serialized object; a mismatch throws
            // InvalidCastException.
            var context = (ExternalImageFeedbackContext)ToFeedbackContext();
            var updatedContext = action(context);
            if (updatedContext != null)
            {
                Context = SerializeContext(updatedContext);
            }
        }

        protected abstract IEnumerable<FeedbackConnecterPathEntity> EnumerateAllConnecterPaths();
    }
}
