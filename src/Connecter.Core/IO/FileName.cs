/*
 * Value object for a file name that keeps the trimmed full name, the name without its extension,
 * and a FileExtension that is either supplied or parsed lazily from the name. Comparison and
 * hashing ignore case. The Modify methods build new instances from NameWithoutExtension, the
 * extension and the added text.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Connecter.IO {

	public class FileName : PathItemBase<FileName> {

		/// <summary>
		/// Set through an object initializer because the parameterless constructor assigns nothing;
		/// presetting the extension means Extension never parses an empty name.
		/// </summary>
		public static readonly FileName Empty = new FileName() { Value = string.Empty, NameWithoutExtension = string.Empty, mExtension = FileExtension.Empty };

		FileExtension mExtension;

		public string Value { get; private set; }

		public string NameWithoutExtension { get; private set; }

		/// <summary>
		/// Parsed from Value on first read and then cached; constructors that receive an extension
		/// skip the parse.
		/// </summary>
		public FileExtension Extension {
			get {
				if( mExtension == null ) {
					mExtension = FileExtension.FromPath( Value );
				}
				return mExtension;
			}
		}

		public bool HasExtension {
			get { return !IOExtensions.IsNullOrEmpty( Extension ); }
		}

		public bool HasNameWithoutExtension {
			get { return !StringUtil.IsNullOrEmpty( NameWithoutExtension ); }
		}

		FileName() {
		}

		FileName( string value ) {
			Value = value.Trim();
			NameWithoutExtension = Path.GetFileNameWithoutExtension( Value );
		}

		FileName( string value, FileExtension extension ) {
			Value = value.Trim();
			NameWithoutExtension = Path.GetFileNameWithoutExtension( Value );
			mExtension = extension;
		}

		public static FileName Create( string value ) {
			if( StringUtil.IsNullOrEmpty( value ) )
				return Empty;

			return new FileName( value );
		}

		public static FileName Create( string name, FileExtension fileExtension ) {
			// The parts are joined as plain text, so "report" with FileExtensions.PDF gives
			// report.pdf; name is not checked for null or empty.
			return new FileName( string.Format( "{0}{1}", name, fileExtension ), fileExtension );
		}

		public static FileName FromPath( string filePath ) {
			if( StringUtil.IsNullOrEmpty( filePath ) ) {
				return Empty;
			}

			// Path.GetFileName keeps only the last segment, e.g. C:\work\scene.fbx gives
			// scene.fbx.
			return new FileName( Path.GetFileName( filePath ) );
		}

		public bool StartsWith( string text, bool ignoreCase = true ) {
			if( ignoreCase ) {
				return Value.StartsWith( text, System.StringComparison.OrdinalIgnoreCase );
			}
			return Value.StartsWith( text );
		}

		public bool ContainsInName( string text, bool ignoreCase = true ) {
			return StringUtil.Contains( Value, text, ignoreCase );
		}

		public bool ContainsInvalidChars() {
			return FileSystemPathValidator.HasInvalidCharsInName( Value );
		}

		public bool HasSameNameWithoutExtension( FileName other ) {
			return string.Equals( NameWithoutExtension, other.NameWithoutExtension, System.StringComparison.OrdinalIgnoreCase );
		}

		public bool IsOnlyCaseDifferent( FileName other ) {
			var isCaseInsensitiveEqual = this == other;
			return isCaseInsensitiveEqual && Value != other.Value;
		}

		#region Modify

		public FileName AppendToName( string value ) {
			// Inserts the text before the extension: photo.jpg with _2 gives photo_2.jpg.
			return new FileName( string.Format( "{0}{1}{2}", NameWithoutExtension, value, Extension.Value ), Extension );
		}

		public FileName AppendToName( string format, params object[] args ) {
			return AppendToName( string.Format( format, args ) );
		}

		public FileName AddPrefix( string prefix ) {
			return new FileName( string.Format( "{0}{1}", prefix, Value ), Extension );
		}

		public FileName AddPrefix( string format, params object[] args ) {
			return AddPrefix( string.Format( format, args ) );
		}

		public FileName ReplaceName( string newName ) {
			return new FileName( string.Format( "{0}{1}", newName, Extension ), Extension );
		}

		public FileName ReplaceName( string format, params object[] args ) {
			return ReplaceName( string.Format( format, args ) );
		}

		public FileName ChangeExtension( string extension ) {
			// Goes through Create, so null or empty combined text gives Empty and the extension is
			// parsed again from the new name.
			return Create( string.Format( "{0}{1}", NameWithoutExtension, extension ) );
		}

		public FileName ChangeExtension( FileExtension extension ) {
			return new FileName( string.Format( "{0}{1}", NameWithoutExtension, extension ) );
		}

		public FileName TrimDigitsFromEnd() {
			// Removes every trailing digit from the name part only: frame0012.png becomes
			// frame.png, and a name without trailing digits is unchanged.
			return Create( Regex.Replace( NameWithoutExtension, @"\d*$", string.Empty ), Extension );
		}

		#endregion

		#region Web

		public WebFilePath ToWebFilePath() {
			return new WebFilePath( Value );
		}

		public WebResourcePath ToWebResourcePath() {
			return new WebResourcePath( Value );
		}

		#endregion

		#region Protected

		protected override bool EqualsCore( FileName other ) => string.Equals( Value, other.Value, System.StringComparison.OrdinalIgnoreCase );

		protected override bool EqualsCore( string value ) => string.Equals( value, Value, System.StringComparison.OrdinalIgnoreCase );

		protected override int GetHashCodeCore() => Value.ToLowerInvariant().GetHashCode();

		#endregion

		public override string ToString() => Value;
	}
}
