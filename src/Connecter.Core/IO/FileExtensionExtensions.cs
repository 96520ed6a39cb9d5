/*
 * Extension methods that classify file extensions by comparing them with fixed literals, on raw
 * strings or on FileExtension values, plus helpers that map an extension to a bitmap save format
 * and join extension lists into text. The string overloads compare ordinally ignoring case, so
 * ".JPG" counts as a jpg. The FileExtension overloads defer to that type's Equals(string) or to ==
 * against FileExtensions constants, so their case handling is whatever FileExtension defines.
 * Combined checks such as IsJpgOrJpeg are built from the single checks and feed
 * GetAssociatedBitmapSourceSaveFormat.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Text;

namespace Connecter.IO
{
    public static class FileExtensionExtensions
    {
        #region File Extensions
        /// <summary>
        /// The static string.Equals with the literal first gives false for a null ext instead of
        /// throwing, and the same holds for every string overload below.
        /// </summary>
        public static bool IsMax(this string ext) => string.Equals(".max", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsJPG(this string ext) => string.Equals(".jpg", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsJPEG(this string ext) => string.Equals(".jpeg", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsPNG(this string ext) => string.Equals(".png", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsBMP(this string ext) => string.Equals(".bmp", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsTGA(this string ext) => string.Equals(".tga", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsPSD(this string ext) => string.Equals(".psd", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsHDR(this string ext) => string.Equals(".hdr", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsHDRI(this string ext) => string.Equals(".hdri", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsEXR(this string ext) => string.Equals(".exr", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsTIF(this string ext) => string.Equals(".tif", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsTIFF(this string ext) => string.Equals(".tiff", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsSBS(this string ext) => string.Equals(".sbs", ext, System.StringComparison.OrdinalIgnoreCase);

        public static bool IsSBSAR(this string ext) => string.Equals(".sbsar", ext, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// From here the value is matched either by FileExtension.Equals with a dotted literal or
        /// by == with a FileExtensions constant, and the two forms are mixed across members.
        /// </summary>
        public static bool IsJPG(this FileExtension ext) => ext.Equals(".jpg");

        public static bool IsJPEG(this FileExtension ext) => ext.Equals(".jpeg");

        /// <summary>
        /// True for either spelling, which lets both map to Jpeg in
        /// GetAssociatedBitmapSourceSaveFormat.
        /// </summary>
        public static bool IsJpgOrJpeg(this FileExtension ext) => ext.IsJPEG() || ext.IsJPG();

        public static bool IsPNG(this FileExtension ext) => ext.Equals(".png");

        public static bool IsBMP(this FileExtension ext) => ext.Equals(".bmp");

        public static bool IsTGA(this FileExtension ext) => ext.Equals(".tga");

        public static bool IsPSD(this FileExtension ext) => ext.Equals(".psd");

        public static bool IsMax(this FileExtension ext) => ext.Equals(".max");

        public static bool IsMat(this FileExtension ext) => ext == FileExtensions.MAT;

        public static bool IsBlend(this FileExtension ext) => ext.Equals(".blend");

        public static bool IsC4D(this FileExtension ext) => ext.Equals(".c4d");

        public static bool IsDAE(this FileExtension ext) => ext.Equals(".dae");

        public static bool IsGIF(this FileExtension ext) => ext.Equals(".gif");

        public static bool IsHDR(this FileExtension ext) => ext.Equals(".hdr");

        public static bool IsHDRI(this FileExtension ext) => ext.Equals(".hdri");

        public static bool IsEXR(this FileExtension ext) => ext.Equals(".exr");

        public static bool IsSBS(this FileExtension ext) => ext.Equals(".sbs");

        public static bool IsSBSAR(this FileExtension ext) => ext.Equals(".sbsar");

        public static bool IsGLTF(this FileExtension ext) => ext == FileExtensions.GLTF;

        public static bool IsGLB(this FileExtension ext) => ext == FileExtensions.GLB;

        public static bool IsTIF(this FileExtension ext) => ext.Equals(".tif");

        public static bool IsTIFF(this FileExtension ext) => ext.Equals(".tiff");

        public static bool IsZip(this FileExtension ext) => ext.Equals(".zip");

        public static bool Is3mf(this FileExtension ext) => ext.Equals(".3mf");

        public static bool IsFBX(this FileExtension ext) => ext == FileExtensions.FBX;

        public static bool IsBVH(this FileExtension ext) => ext == FileExtensions.BVH;

        public static bool IsRFA(this FileExtension ext) => ext == FileExtensions.RFA;

        public static bool IsRVT(this FileExtension ext) => ext == FileExtensions.RVT;

        public static bool IsPY(this FileExtension ext) => ext == FileExtensions.PY;

        public static bool IsMB(this FileExtension ext) => ext == FileExtensions.MB;

        public static bool IsMA(this FileExtension ext) => ext == FileExtensions.MA;

        public static bool IsMS(this FileExtension ext) => ext == FileExtensions.MS;

        public static bool IsMSE(this FileExtension ext) => ext == FileExtensions.MSE;

        public static bool IsUasset(this FileExtension ext) => ext == FileExtensions.UASSET;

        public static bool IsCuap(this FileExtension ext) => ext == FileExtensions.CUAP;

        public static bool IsDLL(this FileExtension ext) => ext == FileExtensions.DLL;

        public static bool IsPDF(this FileExtension ext) => ext == FileExtensions.PDF;

        public static bool IsDWG(this FileExtension ext) => ext == FileExtensions.DWG;

        public static bool IsDXF(this FileExtension ext) => ext == FileExtensions.DXF;

        public static bool IsSKP(this FileExtension ext) => ext == FileExtensions.SKP;

        /// <summary>
        /// Pair checks that treat two spellings or two related formats as one; each just ORs the
        /// single checks.
        /// </summary>
        public static bool IsGLTForGLB(this FileExtension ext) => ext.IsGLTF() || ext.IsGLB();

        public static bool IsHDRorHDRI(this FileExtension ext) => ext.IsHDR() || ext.IsHDRI();

        public static bool IsTifOrTiff(this FileExtension ext) => ext.IsTIF() || ext.IsTIFF();

        public static bool IsMsOrMse(this FileExtension ext) => ext.IsMS() || ext.IsMSE();

        /// <summary>
        /// Returns the empty string when IsNullOrEmpty reports the extension missing, otherwise its
        /// ToString.
        /// </summary>
        public static string GetExtensionText(this FileExtension ext)
        {
            if (!ext.IsNullOrEmpty())
            {
                return ext.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the format of the first test that matches, in order. The null or empty test runs
        /// first, so no other check sees a missing extension. For example, .tiff fails BMP, GIF,
        /// JPG/JPEG and PNG, then matches IsTifOrTiff and gives Tiff.
        /// </summary>
        public static BitmapSourceSaveFormat GetAssociatedBitmapSourceSaveFormat(this FileExtension ext)
        {
            if (ext.IsNullOrEmpty())
            {
                return BitmapSourceSaveFormat.None;
            }
            else if (ext.IsBMP())
            {
                return BitmapSourceSaveFormat.Bmp;
            }
            else if (ext.IsGIF())
            {
                return BitmapSourceSaveFormat.Gif;
            }
            else if (ext.IsJpgOrJpeg())
            {
                return BitmapSourceSaveFormat.Jpeg;
            }
            else if (ext.IsPNG())
            {
                return BitmapSourceSaveFormat.Png;
            }
            else if (ext.IsTifOrTiff())
            {
                return BitmapSourceSaveFormat.Tiff;
            }
            else
            {
                // Extensions with no format here, such as .tga, .psd or .exr, get None, the same
                // result as a missing extension, so callers cannot tell the two apart.
                return BitmapSourceSaveFormat.None;
            }
        }

        /// <summary>
        /// Puts a semicolon after every item, the last included: items formatting as .png and .jpg
        /// give ".png;.jpg;", and an empty sequence gives an empty string.
        /// </summary>
        public static string ToExtensionsString(this IEnumerable<FileExtension> fileExtensions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var ext in fileExtensions)
            {
                sb.AppendFormat("{0};", ext);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every item gets ", " after it, then the two trailing characters are cut: .png and .jpg
        /// build ".png, .jpg, " and end as ".png, .jpg".
        /// </summary>
        public static string ToExtensionsStringWithComma(
            this IEnumerable<FileExtension> fileExtensions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var ext in fileExtensions)
            {
                sb.AppendFormat("{0}, ", ext);
            }
            // The count of 2 must match the length of the ", " separator appended above.
            StringUtil.RemoveLastChars(sb, 2);
            return sb.ToString();
        }
        #endregion
    }
}
