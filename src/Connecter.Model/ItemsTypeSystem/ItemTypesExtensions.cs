/*
 * Holds the built-in extension lists per category as ';'-separated strings and turns them into
 * FileExtension collections. The static constructor parses eight category strings once through
 * GetExtensions into the Default* properties. DefaultActiveExtensions re-parses all nine strings,
 * including the initial other list, on every read and unions them. The Str* strings are public
 * mutable fields, so an assignment made after type initialization reaches DefaultActiveExtensions
 * but not the Default* properties.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
	internal static class ItemTypesExtensions
	{
		/// <summary>
		/// Filled once by the static constructor from the matching Str* string; the private setter
		/// blocks reassignment from outside.
		/// </summary>
		public static IEnumerable<FileExtension> DefaultModelExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultMaterialExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultImageExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultVideoExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultAudioExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultBimExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultCadExtensions { get; private set; }
		public static IEnumerable<FileExtension> DefaultScriptExtensions { get; private set; }

		/// <summary>
		/// Model category; several entries here, such as .uproject, .uasset and .gltf, are also
		/// among those that the numbered extension updates add.
		/// </summary>
		public static string StrDefaultModelExtensions = ".max;.c4d;.mb;.ma;.lxo;.skp;.blend;.lw;.lwo;.3dm;.atl;.aof;.atlo;.fbx;.obj;.3ds;.dae;" +
		                                                    ".vrmesh;.mib;.uproject;.uasset;.bvh;.gltf;.ply;.glb;" +
															".cuap;" +
															".usd;" +
															".dyf;.ghuser;" +
															".abc;" +
															".vrscene;" +
															".3mf";
		public static string StrDefaultMaterialExtensions = ".mat;.mtl;.mdl;.xsh;.sbs;.sbsar;.sbsprs;" +
															".vrmat;.rmtl;";
		public static string StrDefaultImageExtensions = ".jpg;.jpeg;.png;.bmp;.gif;.tif;.tiff;.tga;" +
															".psd;" +
															".hdr;.hdri;" +
		                                                    ".exr;" +
		                                                    ".renv;" +
		                                                    ".ai;" +
		                                                    ".eps;" +
		                                                    ".svg;" +
		                                                    ".webp;";
		/// <summary>
		/// Read directly by the version 4 update, so changing this string also changes what that
		/// update passes to its base.
		/// </summary>
		public static string StrDefaultVideoExtensions = ".avi;.mp4;.mkv;.wmv;.flv;.f4v;.f4p;.mov;.mpeg;.mpg;.mp2;" +
															".mpe;.mpv;.m2v;.m4v;.3gp;.webm;.vob;.ogv;.ogg;.rm;" +
															".amv;";
		public static string StrDefaultAudioExtensions = ".aac;" +
															".aiff;" +
															".alac;" +
															".flac;" +
															".m4a;" +
															".mp3;" +
															".wav;" +
															".wma;";
		public static string StrDefaultBimExtensions = ".gsm;" +
		                                            ".ifc;" +
		                                            ".pln;" +
		                                            ".pla;" +
		                                            ".rfa;.rte;.rft;.rvt;" +
		                                            ".val;";
		public static string StrDefaultCadExtensions = ".dxf;" +
		                                            ".dwg;" +
		                                            ".igs;.iges;" +
		                                            ".sat;" +
		                                            ".step;" +
		                                            ".stl;" +
		                                            ".stp;";
		/// <summary>
		/// The trailing empty literal adds nothing to the value.
		/// </summary>
		public static string StrDefaultScriptExtensions = ".csc;" +
		                                            ".csr;" +
		                                            ".ms;.mse;.mel;.mcr;" +
		                                            ".py;" +
		                                            ".gh;" +
		                                            ".rb;.rbs;" +
		                                            ".dyn;" +
		                                            "";
		/// <summary>
		/// The version 3 update's string .zip;.pdf;.ies; is this set minus .ini, which the other
		/// group of the version 10 update supplies.
		/// </summary>
		public static string InitialOtherExtensions = ".zip;.pdf;.ies;.ini;" +
		                                            "";
	
		/// <summary>
		/// Rebuilt on each access: Union compares the strings with the default comparer, keeps the
		/// first occurrence and drops later duplicates, so an extension listed in two strings
		/// appears once, at its first position in model-to-other order, before
		/// ToFileExtensionsImmutableArray converts the result.
		/// </summary>
		public static IReadOnlyList<FileExtension> DefaultActiveExtensions
		{
			get
			{
				return
					GetDefaultModelExtensions().Union(GetDefaultMaterialExtensions())
						.Union(GetDefaultImageExtensions())
						.Union(GetDefaultVideoExtensions())
						.Union(GetDefaultAudioExtensions())
						.Union(GetDefaultBimExtensions())
						.Union(GetDefaultCadExtensions())
						.Union(GetDefaultScriptExtensions())
						.Union(GetInitialOtherExtensions())
						.ToFileExtensionsImmutableArray();
			}
		}

		/// <summary>
		/// Only the eight category strings are parsed here; the initial other string gets no
		/// property and is read only by DefaultActiveExtensions.
		/// </summary>
		static ItemTypesExtensions()
		{
			DefaultModelExtensions = GetDefaultModelExtensions().ToFileExtensions();
			DefaultMaterialExtensions = GetDefaultMaterialExtensions().ToFileExtensions();
			DefaultImageExtensions = GetDefaultImageExtensions().ToFileExtensions();
			DefaultVideoExtensions = GetDefaultVideoExtensions().ToFileExtensions();
			DefaultAudioExtensions = GetDefaultAudioExtensions().ToFileExtensions();
			DefaultBimExtensions = GetDefaultBimExtensions().ToFileExtensions();
			DefaultCadExtensions = GetDefaultCadExtensions().ToFileExtensions();
			DefaultScriptExtensions = GetDefaultScriptExtensions().ToFileExtensions();
		}

		/// <summary>
		/// Each getter re-parses its string on every call, so it reflects the field's current
		/// value.
		/// </summary>
		private static IEnumerable<string> GetDefaultModelExtensions()
		{
			return GetExtensions(StrDefaultModelExtensions);
		}

		private static IEnumerable<string> GetDefaultMaterialExtensions()
		{
			return GetExtensions(StrDefaultMaterialExtensions);
		}

		private static IEnumerable<string> GetDefaultImageExtensions()
		{
			return GetExtensions(StrDefaultImageExtensions);
		}

		private static IEnumerable<string> GetDefaultVideoExtensions()
		{
			return GetExtensions(StrDefaultVideoExtensions);
		}

		private static IEnumerable<string> GetDefaultAudioExtensions()
		{
			return GetExtensions(StrDefaultAudioExtensions);
		}

		private static IEnumerable<string> GetDefaultBimExtensions()
		{
			return GetExtensions(StrDefaultBimExtensions);
		}

		private static IEnumerable<string> GetDefaultCadExtensions()
		{
			return GetExtensions(StrDefaultCadExtensions);
		}

		private static IEnumerable<string> GetDefaultScriptExtensions()
		{
			return GetExtensions(StrDefaultScriptExtensions);
		}

		private static IEnumerable<string> GetInitialOtherExtensions()
		{
			return GetExtensions(InitialOtherExtensions);
		}

		/// <summary>
		/// Returns an empty sequence for null or empty input; otherwise it splits with
		/// ToStringArray(';') and trims '*' from both ends of each entry, so *.jpg becomes .jpg,
		/// then materializes the result into an array.
		/// </summary>
		private static IEnumerable<string> GetExtensions(string typesString)
		{
			if (!string.IsNullOrEmpty(typesString))
			{
				return typesString.ToStringArray(';').Select(ext => ext.Trim('*')).ToArray();
			}
			return Enumerable.Empty<string>();
		}
	}
}
