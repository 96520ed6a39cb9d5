/*
 * Turns material details into the string-based payloads for copy, move and delete messages,
 * sending file paths as full-path strings. The two private builders render indices and names as
 * bracketed list strings. Copy and move wrap both lists in a SourceMaterials object, while delete
 * passes them as separate arguments.
 */
using System.Collections.Generic;
using System.Text;

using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal static class MaterialsMessagesPayloadFactory
    {
        public static CopyMaterialsMessagePayload CreateCopyPayload(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath)
        {
            return new CopyMaterialsMessagePayload(sourceFilePath.FullPath, CreateSourceMaterials(sourceMaterialDetailsList), destinationFilePath.FullPath);
        }

        public static MoveMaterialsMessagePayload CreateMovePayload(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath)
        {
            return new MoveMaterialsMessagePayload(sourceFilePath.FullPath, CreateSourceMaterials(sourceMaterialDetailsList), destinationFilePath.FullPath);
        }

        public static DeleteMaterialsMessagePayload CreateDeletePayload(FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            return new DeleteMaterialsMessagePayload(filePath.FullPath, CreateSourceMaterialsIndices(materialDetailsList), CreateSourceMaterialsNames(materialDetailsList));
        }

        private static SourceMaterials CreateSourceMaterials(IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList)
        {
            return new SourceMaterials()
            {
                Indices = CreateSourceMaterialsIndices(sourceMaterialDetailsList),
                Names = CreateSourceMaterialsNames(sourceMaterialDetailsList)
            };
        }

        private static string CreateSourceMaterialsIndices(IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList)
        {
            var sb = new StringBuilder("#(");

            foreach (var mi in sourceMaterialDetailsList)
            {
                sb.AppendFormat("{0},", mi.Index);
            }
            // Each item appends a trailing comma, so trimming one character removes the last comma
            // before the list is closed; indices 3 and 7 give #(3,7).
            sb.Length -= 1;
            sb.Append(")");

            return sb.ToString();
        }

        private static string CreateSourceMaterialsNames(IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList)
        {
            var sb = new StringBuilder("#(");

            foreach (var mi in sourceMaterialDetailsList)
            {
                // The verbatim format writes a backslash, a quote, the name, a backslash, a quote
                // and a comma for each item, so the names Brick and Glass give
                // #(\"Brick\",\"Glass\") once the trailing comma is trimmed.
                sb.AppendFormat(@"\""{0}\"",", mi.Name);
            }
            sb.Length -= 1;
            sb.Append(")");

            return sb.ToString();
        }
    }
}
