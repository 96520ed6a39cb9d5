using System.Text.RegularExpressions;

namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerCleanUp : INameTransformer
    {
        // Characters with an option of their own are not symbols here.
        const string SymbolsPattern = @"[^\p{L}\p{N}\s.,_+\-()\[\]{}]";
        const string BracketsPattern = @"[()\[\]{}]";
        // Anything outside printable ASCII: accented letters, other scripts, control characters.
        const string StrippedPattern = @"[^\x20-\x7E]";

        public void Transform(AssetsNameTransformContext context)
        {
            if (!CanApplyTransformation(context))
                return;

            var settings = context.Settings;
            var replaceString = settings.CleanUpTransformationReplaceString ?? string.Empty;
            var fileName = context.TransformedFileName;

            // "%20" is the space as written in URLs.
            if (settings.CleanUpTransformationIsReplaceASCIISpace)
                fileName = fileName.Replace("%20", replaceString);
            if (settings.CleanUpTransformationIsReplaceDot)
                fileName = fileName.Replace(".", replaceString);
            if (settings.CleanUpTransformationIsReplaceComma)
                fileName = fileName.Replace(",", replaceString);
            if (settings.CleanUpTransformationIsReplaceUnderscore)
                fileName = fileName.Replace("_", replaceString);
            if (settings.CleanUpTransformationIsReplacePlus)
                fileName = fileName.Replace("+", replaceString);
            if (settings.CleanUpTransformationIsReplaceMinus)
                fileName = fileName.Replace("-", replaceString);
            if (settings.CleanUpTransformationIsReplaceBrackets)
                fileName = Regex.Replace(fileName, BracketsPattern, replaceString.Replace("$", "$$"));
            if (settings.CleanUpTransformationIsReplaceSymbols)
                fileName = Regex.Replace(fileName, SymbolsPattern, replaceString.Replace("$", "$$"));
            if (settings.CleanUpTransformationIsReplaceStripped)
                fileName = Regex.Replace(fileName, StrippedPattern, replaceString.Replace("$", "$$"));
            if (settings.CleanUpTransformationIsReplaceSpaces)
                fileName = fileName.Replace(" ", replaceString);

            // A space goes between a lower-case letter and the upper-case one after it:
            // "OldTreeModel" becomes "Old Tree Model".
            if (settings.CleanUpTransformationIsInsertSpace)
                fileName = Regex.Replace(fileName, @"(?<=\p{Ll})(?=\p{Lu})", " ");

            // Runs of spaces become one space and the ends are trimmed, so this comes last.
            if (settings.CleanUpTransformationIsFixSpaces)
                fileName = Regex.Replace(fileName, @" {2,}", " ").Trim();

            if (fileName == context.TransformedFileName)
                return;

            context.TransformedFileName = fileName;
            context.ResultType = fileName.IsNotNullOrEmpty()
                ? BatchRenameAssetsResultType.TransformationAppliedSuccessfully
                : BatchRenameAssetsResultType.TransformationWarningEmptyName;
        }

        bool CanApplyTransformation(AssetsNameTransformContext context)
        {
            return context.TransformedFileName.IsNotNullOrEmpty();
        }
    }
}
