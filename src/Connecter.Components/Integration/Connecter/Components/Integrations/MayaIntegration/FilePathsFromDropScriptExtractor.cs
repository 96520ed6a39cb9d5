/*
 * Recovers file paths from a drop script by matching its assetPath=r"..." assignment, either by
 * reading the script from disk through IFileSystem or by taking the text directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Connecter.IO;
using sybelio.IO;
using sybelio.Diagnostics;

namespace Connecter.Components.Integrations.MayaIntegration
{
    internal static class FilePathsFromDropScriptExtractor
    {
        private const string DropScriptFilePathsMatchPattern = "assetPath=r\"(?<FilePaths>.*)\"";

        /// <summary>
        /// Any read or parse exception is logged and swallowed, so callers get an empty sequence
        /// rather than an error.
        /// </summary>
        public static IEnumerable<string> Extract(IFileSystem fileSystem, string dropScriptFullPath)
        {
            var filesPaths = Enumerable.Empty<string>();
            try
            {
                string content = fileSystem.ReadTextFromFile(dropScriptFullPath);
                filesPaths = ExtractFromDropScriptText(content);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading .py file!");
            }

            return filesPaths;
        }

        public static IEnumerable<string> ExtractFromDropScriptText(string dropScriptContent)
        {
            var paths = new List<string>();
            // Singleline lets . cross newlines, so the greedy .* runs to the last double quote in
            // the whole text. Only the first match is used and the group is not repeated, so the
            // list holds at most one path.
            Match match = Regex.Match(dropScriptContent, DropScriptFilePathsMatchPattern, RegexOptions.Singleline);
            if (match.Success)
            {
                Group filePathsGroup = match.Groups["FilePaths"];
                if (filePathsGroup.Success)
                {
                    foreach (Capture filePath in filePathsGroup.Captures)
                    {
                        paths.Add(filePath.Value);
                    }
                }
            }

            return paths;
        }
    }
}
