/*
 * Pairs a source preview entity with a destination preview entity, held in readonly fields fixed
 * at construction.
 */
namespace Connecter.Teamwork.Tools.RestorePreviewsTool
{
	using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Represents a view to be restored.
    /// </summary>
    internal class MissingPreviewData
    {
        public readonly PreviewEntity SourceEntity;

        public readonly PreviewEntity DestinationEntity;

        /// <summary>
        /// Both arguments are stored as given, with no null checks.
        /// </summary>
        public MissingPreviewData(PreviewEntity sourceEntity, PreviewEntity destinationEntity)
        {
            SourceEntity = sourceEntity;
            DestinationEntity = destinationEntity;
        }
    }
}
