/*
 * Tags the first unclassified variant marker with the sequential variant classifier. The marker is
 * either a single token of one or two digits followed by one lowercase letter, such as "3b", or a
 * one- or two-digit token followed by an unclassified single-letter token, such as "3" and "b".
 * The single-token form is tagged in place. The split form is joined into one new token that
 * replaces both source tokens.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierVariant : ITokenClassifier
   {
      /// <summary>
      /// Anchored at both ends, so "12a" matches but "123a" and "3ab" do not.
      /// </summary>
      private readonly Regex regexFullVariantToken = new Regex(@"(^\d{1,2}[a-z]$)");
      private readonly Regex regexVariantOneOrTwoDigits = new Regex(@"^\d{1,2}$");
      private readonly Regex regexVariantChar = new Regex(@"^[a-z]$");

      public void Classify(TokenClassifierContext context)
      {
         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         // Cleared after the first match, and later tokens are copied as they are.
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(filenameTokens, currentToken, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // A merge always consumes exactly two tokens, so skipping one extra position
                     // is enough.
                     currentTokenIndex++;
                  }
               }
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }

      private ApplyClassifierResult TryToApplyClassifier(List<Token> filenameTokens, Token currentToken, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         if (currentToken.IsMatchingRegex(this.regexFullVariantToken))
         {
            currentToken.AssignClassifier(ClassifierTypes.VariantSequential);
            result.OutputToken = currentToken;
            
            result.IsClassifierApplied = true;
         }
         else
         {
            if (currentToken.IsMatchingRegex(this.regexVariantOneOrTwoDigits))
            {
               // A lone digit token that is not followed by a letter leaves the result unapplied,
               // and the scan goes on.
               result = this.HandleTokenIsOneOrTwoDigits(filenameTokens, currentToken, currentTokenIndex);
            }
         }

         return result;
      }

      private ApplyClassifierResult HandleTokenIsOneOrTwoDigits(List<Token> filenameTokens, Token currentToken, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         Int32 nextTokenIndex = currentTokenIndex + 1;
         // The letter part must exist and still be unclassified.
         if (nextTokenIndex < filenameTokens.Count() && !filenameTokens[nextTokenIndex].IsClassified)
         {
            Token nextToken = filenameTokens[nextTokenIndex];
            result = this.TryToClassifySecondPart(currentToken, nextToken);
         }

         return result;
      }

      private ApplyClassifierResult TryToClassifySecondPart(Token currentToken, Token nextToken)
      {
         var result = new ApplyClassifierResult();

         if (nextToken.IsMatchingRegex(this.regexVariantChar))
         {
            // The two tokens are concatenated with nothing between them, so "3" and "b" become
            // "3b".
            String toParse = $"{currentToken}{nextToken}";
            var token = new Token(toParse);

            token.AssignClassifier(ClassifierTypes.VariantSequential);

            result.OutputToken = token;
            result.IsOutputFromMultipleTokens = true;
            result.IsClassifierApplied = true;
         }

         return result;
      }
   }
}
