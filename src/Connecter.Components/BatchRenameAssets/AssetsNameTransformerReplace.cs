using System.Text.RegularExpressions;

namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerReplace : INameTransformer
    {
        public void Transform(AssetsNameTransformContext context)
        {
            var settings = context.Settings;
            if (!CanApplyTransformation(context.TransformedFileName, settings.ReplaceTransformationFindString))
                return;

            // Literal text is escaped, and so is a '$' in its replacement, so both are taken as
            // they are typed. Only a pattern may use groups in its replacement.
            var options = settings.ReplaceTransformationIsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            var pattern = settings.ReplaceTransformationIsRegex
                ? settings.ReplaceTransformationFindString
                : Regex.Escape(settings.ReplaceTransformationFindString);
            var replacement = settings.ReplaceTransformationWithString ?? string.Empty;
            if (!settings.ReplaceTransformationIsRegex)
                replacement = replacement.Replace("$", "$$");

            // A name without the text is left as it is, with its ResultType.
            if (!Regex.IsMatch(context.TransformedFileName, pattern, options))
                return;

            context.TransformedFileName = Regex.Replace(context.TransformedFileName, pattern, replacement, options);

            context.ResultType = context.TransformedFileName.IsNotNullOrEmpty()
                ? BatchRenameAssetsResultType.TransformationAppliedSuccessfully
                : BatchRenameAssetsResultType.TransformationWarningEmptyName;
        }

        bool CanApplyTransformation(string fileName, string findString)
        {
            return fileName.IsNotNullOrEmpty() && findString.IsNotNullOrEmpty();
        }
    }
}
