/*
 * Gives every token that is still unclassified after the other passes an unclassified classifier
 * named after its text. When the MergeUnclassifiedTokens option is set, each run of adjacent
 * unclassified tokens is first joined into one new token. Otherwise the existing tokens are tagged
 * in place and the list itself is kept.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   internal class TokenClassifierUnclassified : ITokenClassifier
   {
      public void Classify(TokenClassifierContext context)
      {
         if (context.Options.MergeUnclassifiedTokens)
         {
            this.ClassifyAndMerge(context);
         }
         else
         {
            this.ClassifyWithoutMerge(context);
         }
      }

      private void ClassifyWithoutMerge(TokenClassifierContext context)
      {
         foreach (Token token in context.Tokens.Where(t => !t.IsClassified))
         {
            ApplyClassifier(token);
         }
      }

      private void ClassifyAndMerge(TokenClassifierContext context)
      {
         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;

         for (Int32 currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (!currentToken.IsClassified)
            {
               // Always succeeds, since the run starts with at least the current token.
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(filenameTokens, currentToken, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // Jumps past the joined run. Example: "red", "oak", "2" with "2" already
                     // classified merge into "redoak"; the count is 2, so the index moves by 1
                     // before the loop step lands on "2".
                     currentTokenIndex += classifierResult.OutputFromMultipleTokensCount - 1;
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
         Int32 matchedTokens = 1;
         String joinedName = currentToken.Name;

         Int32 nextTokenIndex;
         for (nextTokenIndex = currentTokenIndex + 1; nextTokenIndex < filenameTokens.Count; nextTokenIndex++)
         {
            if (filenameTokens[nextTokenIndex].IsClassified)
            {
               break;
            }

            // Names are joined with no separator, and the loop stops at the first classified token
            // or at the end of the list.
            joinedName = $"{joinedName}{filenameTokens[nextTokenIndex].Name}";
            matchedTokens++;
         }

         var token = new Token(joinedName);
         ApplyClassifier(token);

         result.OutputToken = token;
         result.IsOutputFromMultipleTokens = matchedTokens > 1;
         result.OutputFromMultipleTokensCount = matchedTokens;
         result.IsClassifierApplied = true;

         return result;
      }

      /// <summary>
      /// Shared by both modes, so a merged token and an in-place token get the same kind of
      /// classifier.
      /// </summary>
      private static void ApplyClassifier(Token token)
      {
         token.AssignClassifier(new UnclassifiedClassifier(token.Name));
      }
   }
}
