/*
 * Changes the letter case of a non-empty transformed file name according to the configured option
 * and marks the context as successfully transformed; a null or empty name is left as it is.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerCase : INameTransformer
    {
        public void Transform(AssetsNameTransformContext context)
        {
            if (!CanApplyTransformation(context))
                return;

            switch (context.Settings.CaseTransformationType) 
            {
                case CaseOptions.LowerCase:
                    context.TransformedFileName = ToLowerCase(context.TransformedFileName);
                    break;
                case CaseOptions.UpperCase:
                    context.TransformedFileName = ToUpperCase(context.TransformedFileName);
                    break;
                case CaseOptions.InvertCase:
                    context.TransformedFileName = ToInvertCase(context.TransformedFileName);
                    break;
                case CaseOptions.FirstLetterCapital:
                    context.TransformedFileName = ToFirstLetterCapital(context.TransformedFileName);
                    break;
                case CaseOptions.CapitalizeWords:
                    context.TransformedFileName = ToCapitalizeWords(context.TransformedFileName);
                    break;
                case CaseOptions.None:
                    // do nothing
                    break;
            }

            // Success is flagged for any non-empty name, including under None or an option the
            // switch does not handle, where the name is unchanged.
            if (context.TransformedFileName.IsNotNullOrEmpty())
                context.ResultType = BatchRenameAssetsResultType.TransformationAppliedSuccessfully;
        }

        bool CanApplyTransformation(AssetsNameTransformContext context)
        {
            return context.TransformedFileName.IsNotNullOrEmpty();
        }

        /// <summary>
        /// ToLower and ToUpper without arguments use the current culture, unlike the invariant
        /// culture used by ToCapitalizeWords.
        /// </summary>
        private string ToLowerCase(string fileName)
        {
            return fileName.ToLower();
        }

        private string ToUpperCase(string fileName) 
        {
            return fileName.ToUpper();
        }
       
        private string ToInvertCase(string fileName)
        {
            // Only letters are flipped, so "aB1" becomes "Ab1".
            return new string(fileName.Select(c => (char.IsLetter(c) ? (char.IsUpper(c) ? char.ToLower(c) : char.ToUpper(c)) : c)).ToArray());
        }

        private string ToFirstLetterCapital(string fileName) 
        {                        
            // First needs a non-empty name, which CanApplyTransformation guarantees; everything
            // after the first character is lowered, so "hELLO World" becomes "Hello world".
            string firstChar = fileName.First().ToString();
            return firstChar.ToUpper() + fileName.Substring(1).ToLower();
        }

        private string ToCapitalizeWords(string fileName) 
        {            
            // ToTitleCase capitalizes each word's first letter and lowers the rest but leaves
            // all-uppercase words alone, so "my NEW file" becomes "My NEW File".
            TextInfo myTI = CultureInfo.InvariantCulture.TextInfo;
            return myTI.ToTitleCase(fileName);
        }
    }
}
