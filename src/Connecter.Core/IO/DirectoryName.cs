/*
 * Value object for a single directory name: trimmed text, compared and hashed without regard to
 * case, with factories that map null or empty input to the shared Empty instance. Modify methods
 * never change an instance; each one builds a new name from the current text.
 */
using System.IO;

namespace Connecter.IO {

	public class DirectoryName : PathItemBase<DirectoryName> {

		public static readonly DirectoryName Empty = new DirectoryName();

		public string Value { get; private set; }

		DirectoryName() {
			Value = string.Empty;
		}

		DirectoryName( string value ) {
			// Every constructed name is trimmed here, including results of AppendToName, AddPrefix
			// and ReplaceName; a null value throws.
			Value = value.Trim();
		}

		public static DirectoryName Create( string value ) {
			if( StringUtil.IsNullOrEmpty( value ) )
				return Empty;

			return new DirectoryName( value );
		}

		public static DirectoryName FromPath( string directoryPath ) {
			if( StringUtil.IsNullOrEmpty( directoryPath ) )
				return Empty;

			var directoryInfo = new DirectoryInfo( directoryPath );
			// A root directory has no parent, so its whole path text is kept as the name; any
			// other path keeps only its last segment, e.g. assets for C:\work\assets.
			if( directoryInfo.Parent == null ) {
				return new DirectoryName( directoryPath );
			}

			return new DirectoryName( directoryInfo.Name );
		}

		public bool ContainsInvalidChars() {
			return FileSystemPathValidator.HasInvalidCharsInName( Value );
		}

		public bool Contains( string value, bool ignoreCase = true ) {
			return StringUtil.Contains( Value, value, ignoreCase );
		}

		public bool Is( string value ) {
			return Equals( value );
		}

		/// <summary>
		/// True only when the names match ignoring case but differ in exact text, e.g. Docs against
		/// docs; identical text gives false.
		/// </summary>
		public bool IsOnlyCaseDifferent( DirectoryName newPath ) {
			var isCaseInsensitiveEqual = this == newPath;
			return isCaseInsensitiveEqual && Value != newPath.Value;
		}

		#region Modify

		public DirectoryName AppendToName( string value ) {
			return new DirectoryName( $"{Value}{value}" );
		}

		public DirectoryName AppendToName( string format, params object[] args ) {
			return AppendToName( string.Format( format, args ) );
		}

		public DirectoryName AddPrefix( string prefix ) {
			return new DirectoryName( $"{prefix}{Value}" );
		}

		public DirectoryName AddPrefix( string format, params object[] args ) {
			return AddPrefix( string.Format( format, args ) );
		}

		public DirectoryName ReplaceName( string newName ) {
			return new DirectoryName( newName );
		}

		public DirectoryName ReplaceName( string format, params object[] args ) {
			return ReplaceName( string.Format( format, args ) );
		}

		#endregion

		#region Web

		public WebDirectoryPath ToWebDirectoryPath() {
			return new WebDirectoryPath( Value );
		}

		public WebResourcePath ToWebResourcePath() {
			return new WebResourcePath( Value );
		}

		#endregion

		#region Protected

		protected override bool EqualsCore( DirectoryName other ) => string.Equals( Value, other.Value, System.StringComparison.OrdinalIgnoreCase );

		protected override bool EqualsCore( string value ) => string.Equals( value, Value, System.StringComparison.OrdinalIgnoreCase );

		/// <summary>
		/// Hashing the lower-invariant text gives equal hash codes for names that EqualsCore treats
		/// as equal.
		/// </summary>
		protected override int GetHashCodeCore() => Value.ToLowerInvariant().GetHashCode();

		#endregion

		public override string ToString() => Value;
	}
}
