/*
 * Describes a file's version state. NotVersioned and ContentModified are shared instances without
 * a revision, and Versioned wraps a revision. Only an attached revision makes IsVersioned true.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class FileContentStatus
	{
		public static FileContentStatus NotVersioned = new FileContentStatus( null, false );
		/// <summary>
		/// A modified file reports IsVersioned as false, because this instance carries no revision.
		/// </summary>
		public static FileContentStatus ContentModified = new FileContentStatus( null, true );

		public static FileContentStatus Versioned( Revision revision )
		{
			return new FileContentStatus( revision, false );
		}

		public Revision Revision { get; private set; }

		public bool IsVersioned { get { return Revision != null; } }

		/// <summary>
		/// The content is modified but not committed or created factually in the VCS
		/// </summary>
		public bool IsContentModified { get; private set; }

		private FileContentStatus( Revision revision, bool isContentModified )
		{
			Revision = revision;
			IsContentModified = isContentModified;
		}
	}
}
