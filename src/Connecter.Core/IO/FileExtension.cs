/*
 * Models a file extension as trimmed, lowercase text that normally includes the leading dot,
 * compared without regard to case. FileExtensions holds shared instances for the extensions the
 * program recognizes. The factories turn null or empty input into the shared Empty instance, while
 * the public constructor accepts any non-null string.
 */
using System;

namespace Connecter.IO {

	public class FileExtension : PathItemBase<FileExtension> {

		public static readonly FileExtension Empty = new FileExtension( string.Empty );

		public string Value { get; private set; }

		/// <summary>
		/// Drops the first character whatever it is, so .png gives png; an empty value gives an
		/// empty string.
		/// </summary>
		public string ValueWithoutDot {
			get {
				if( Value.Length > 0 )
					return Value.Substring( 1 );
				return string.Empty;
			}
		}

		public FileExtension( string value ) {
			// Every stored value is lowercase, which lets GetHashCodeCore hash Value directly;
			// ToLower uses the current culture, and a null value throws.
			Value = value.Trim().ToLower();
		}

		/// <summary>
		/// Differs from the constructor only in returning the shared Empty for null or empty text.
		/// </summary>
		public static FileExtension Create( string ext ) {
			if( StringUtil.IsNullOrEmpty( ext ) )
				return Empty;

			return new FileExtension( ext );
		}

		/// <summary>
		/// The extension text comes from PathUtil.GetExtension; a path with no extension gives
		/// Empty.
		/// </summary>
		public static FileExtension FromPath( string path ) {
			if( string.IsNullOrEmpty( path ) ) {
				return Empty;
			}

			var extension = PathUtil.GetExtension( path );
			if( StringUtil.IsNullOrEmpty( extension ) ) {
				return Empty;
			}

			return new FileExtension( extension );
		}

		protected override bool EqualsCore( FileExtension other ) {
			return string.Equals( Value, other.Value, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// The incoming string is neither trimmed nor lowercased, but case is ignored: .PNG equals
		/// a .png extension, while " .png" with a leading space does not.
		/// </summary>
		protected override bool EqualsCore( string extension ) {
			return string.Equals( extension, Value, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Value is already lowercase from the constructor, so its plain hash matches the
		/// case-insensitive equality for ASCII extensions like those below.
		/// </summary>
		protected override int GetHashCodeCore() {
			return Value.GetHashCode();
		}

		public override string ToString() => Value;
	}

	/// <summary>
	/// Each field is created once through Create from a lowercase dotted literal, so a candidate
	/// compares case-insensitively with == or Equals(string); for example
	/// FileExtensions.PNG.Equals(".PNG") is true.
	/// </summary>
	public static class FileExtensions {

		public static readonly FileExtension AI = FileExtension.Create( ".ai" );
		public static readonly FileExtension MAX = FileExtension.Create( ".max" );
		public static readonly FileExtension C4D = FileExtension.Create( ".c4d" );
		//Blender
		public static readonly FileExtension BLEND = FileExtension.Create( ".blend" );
		//interchange and mesh/animation formats
		public static readonly FileExtension OBJ = FileExtension.Create( ".obj" );
		public static readonly FileExtension DAE = FileExtension.Create( ".dae" );
		//BIM
		public static readonly FileExtension RTE = FileExtension.Create( ".rte" );//Revit template
		public static readonly FileExtension RFT = FileExtension.Create( ".rft" );//Revit family template
		public static readonly FileExtension RFA = FileExtension.Create( ".rfa" );//Revit family
		public static readonly FileExtension RVT = FileExtension.Create( ".rvt" );//Revit project
		//Unreal
		public static readonly FileExtension UASSET = FileExtension.Create( ".uasset" );
		public static readonly FileExtension UPROJECT = FileExtension.Create( ".uproject" );
		//definition
		public static readonly FileExtension IGS = FileExtension.Create( ".igs" );
		public static readonly FileExtension SAT = FileExtension.Create( ".sat" );
		public static readonly FileExtension STP = FileExtension.Create( ".stp" );
		//carabased
		public static readonly FileExtension DWG = FileExtension.Create( ".dwg" );
		public static readonly FileExtension DXF = FileExtension.Create( ".dxf" );
		//gamedev/visualisation/animation
		public static readonly FileExtension MIB = FileExtension.Create( ".mib" );
		public static readonly FileExtension VRMESH = FileExtension.Create( ".vrmesh" );
		public static readonly FileExtension FBX = FileExtension.Create( ".fbx" );
		public static readonly FileExtension SKP = FileExtension.Create( ".skp" );
		public static readonly FileExtension MA = FileExtension.Create( ".ma" );
		public static readonly FileExtension MB = FileExtension.Create( ".mb" );
		public static readonly FileExtension BVH = FileExtension.Create( ".bvh" );
		public static readonly FileExtension GLTF = FileExtension.Create( ".gltf" );
		public static readonly FileExtension GLB = FileExtension.Create( ".glb" );
		public static readonly FileExtension DWFX = FileExtension.Create( ".dwfx" );
		public static readonly FileExtension LXO = FileExtension.Create( ".lxo" );
		public static readonly FileExtension LWO = FileExtension.Create( ".lwo" );
		/// <summary>
		/// The leading underscore is needed because a C# identifier can't start with a digit.
		/// </summary>
		public static readonly FileExtension _3DS = FileExtension.Create( ".3ds" );
		public static readonly FileExtension _3MF = FileExtension.Create( ".3mf" );
		//images
		public static readonly FileExtension JPG = FileExtension.Create( ".jpg" );
		public static readonly FileExtension JPEG = FileExtension.Create( ".jpeg" );
		public static readonly FileExtension PNG = FileExtension.Create( ".png" );
		public static readonly FileExtension BMP = FileExtension.Create( ".bmp" );
		public static readonly FileExtension GIF = FileExtension.Create( ".gif" );
		public static readonly FileExtension TGA = FileExtension.Create( ".tga" );
		public static readonly FileExtension PSD = FileExtension.Create( ".psd" );
		public static readonly FileExtension HDR = FileExtension.Create( ".hdr" );
		public static readonly FileExtension HDRI = FileExtension.Create( ".hdri" );
		public static readonly FileExtension EXR = FileExtension.Create( ".exr" );
		public static readonly FileExtension TIF = FileExtension.Create( ".tif" );
		public static readonly FileExtension TIFF = FileExtension.Create( ".tiff" );
		//textures/materials
		public static readonly FileExtension MAT = FileExtension.Create( ".mat" );
		public static readonly FileExtension MTL = FileExtension.Create( ".mtl" );
		public static readonly FileExtension XSH = FileExtension.Create( ".xsh" );
		public static readonly FileExtension SBS = FileExtension.Create( ".sbs" );
		public static readonly FileExtension SBSAR = FileExtension.Create( ".sbsar" );
		public static readonly FileExtension SBSPRS = FileExtension.Create( ".sbsprs" );
		//misc
		public static readonly FileExtension ZIP = FileExtension.Create( ".zip" );
		public static readonly FileExtension XML = FileExtension.Create( ".xml" );
		public static readonly FileExtension JSON = FileExtension.Create( ".json" );
		public static readonly FileExtension EXE = FileExtension.Create( ".exe" );
		public static readonly FileExtension PDF = FileExtension.Create( ".pdf" );
		public static readonly FileExtension PY = FileExtension.Create( ".py" );
		public static readonly FileExtension DS = FileExtension.Create( ".ds" );
		public static readonly FileExtension DLL = FileExtension.Create( ".dll" );
		public static readonly FileExtension CUAP = FileExtension.Create( ".cuap" );
		public static readonly FileExtension CTRDROP = FileExtension.Create( ".ctrdrop" );
		public static readonly FileExtension MS = FileExtension.Create( ".ms" );
		public static readonly FileExtension MSE = FileExtension.Create( ".mse" );
		public static readonly FileExtension SVG = FileExtension.Create( ".svg" );
		//video
		public static readonly FileExtension AVI = FileExtension.Create( ".avi" );
		public static readonly FileExtension WMV = FileExtension.Create( ".wmv" );
		public static readonly FileExtension MKV = FileExtension.Create( ".mkv" );
		public static readonly FileExtension MP4 = FileExtension.Create( ".mp4" );
		public static readonly FileExtension MOV = FileExtension.Create( ".mov" );
		public static readonly FileExtension MPG = FileExtension.Create( ".mpg" );
	}
}
