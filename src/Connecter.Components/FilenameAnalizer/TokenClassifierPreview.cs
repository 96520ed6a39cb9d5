/*
 * Finds the first unclassified token that names a preview from the context's preview dictionary
 * and tags it as a plain or sequential preview. For each dictionary entry, three patterns are
 * built from its lowercased name. The first is the name with a separator and one or two digits at
 * the end, the second is the name directly followed by such digits, and the third is the name as a
 * standalone word. The first two tag the token as sequential in place. The standalone case tags it
 * as a plain preview and then tries to join it with a following digit token into one new
 * sequential token.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierPreview : ITokenClassifier
   {
      private readonly Regex regexOneOrTwoDigits = new Regex(@"\d{1,2}");

      public void Classify(TokenClassifierContext context)
      {
         ITokenClassifierDictionary previews = this.GetPreviews(context);

         if (previews == null)
            return;

         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(previews, filenameTokens, currentToken, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // A merge here always joins exactly two tokens, so stepping over one more
                     // position is enough.
                     currentTokenIndex++;
                  }
               }
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }


      private ITokenClassifierDictionary GetPreviews(TokenClassifierContext context)
      {
         return context.Dictionaries.FirstOrDefault(d => d.Type == ClassifierTypeID.Preview);
      }

      private ApplyClassifierResult TryToApplyClassifier(ITokenClassifierDictionary previews, List<Token> filenameTokens, Token currentToken, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         // Entries are tried in dictionary order, and the loop stops at the first one that
         // applies.
         foreach (Preview preview in previews.Entities)
         {
            // For a name "preview", both "preview-3" and "preview_12" fit this pattern, and
            // "preview3" fits the next one.
            var regexAlwaysSecondPart = new Regex(@"(^|\s)" + preview.Name.ToLower() + "[ \\-_.]{1}\\d{1,2}$");
            var regexOptionalSecondPart = new Regex(@"(^|\s)" + preview.Name.ToLower() + "\\d{1,2}$");
            var regexOneWord = new Regex(@"(^|\s)" + preview.Name.ToLower() + "(\\s|$)");

            if (currentToken.IsMatchingRegex(regexAlwaysSecondPart) || currentToken.IsMatchingRegex(regexOptionalSecondPart))
            {
               currentToken.AssignClassifier(ClassifierTypes.PreviewSequential);

               result.OutputToken = currentToken;
               result.IsClassifierApplied = true;
            }
            else
            {
               if (currentToken.IsMatchingRegex(regexOneWord))
               {
                  result = this.HandleTokenIsPreviewString(filenameTokens, currentToken, currentTokenIndex);
               }
            }

            if (result.IsClassifierApplied)
            {
               break;
            }
         }

         return result;
      }

      private ApplyClassifierResult HandleTokenIsPreviewString(List<Token> filenameTokens, Token currentToken, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();
         // The token is tagged as a plain preview before the neighbour is examined, and this
         // object keeps that tag even when a merged token replaces it in the output.
         currentToken.AssignClassifier(ClassifierTypes.Preview);

         result.OutputToken = currentToken;
         result.IsClassifierApplied = true;

         Int32 nextTokenIndex = currentTokenIndex + 1;
         // The neighbour must exist and still be unclassified to be merged.
         if (nextTokenIndex < filenameTokens.Count() && !filenameTokens[nextTokenIndex].IsClassified)
         {
            Token nextToken = filenameTokens[nextTokenIndex];
            ApplyClassifierResult secondPartResult = this.TryToClassifySecondPart(currentToken, nextToken);

            if (secondPartResult.IsClassifierApplied)
            {
               result = secondPartResult;
            }
         }

         return result;
      }

      private ApplyClassifierResult TryToClassifySecondPart(Token currentToken, Token nextToken)
      {
         var result = new ApplyClassifierResult();

         if (nextToken.IsMatchingRegex(this.regexOneOrTwoDigits))
         {
            // Example: "preview" and "2" become a new token built from both with nothing between
            // them, tagged as sequential.
            String toParse = $"{currentToken}{nextToken}";
            var token = new Token(toParse);

            token.AssignClassifier(ClassifierTypes.PreviewSequential);
            
            result.OutputToken = token;
            result.IsOutputFromMultipleTokens = true;
            result.IsClassifierApplied = true;
         }

         return result;
      }
   }
}
