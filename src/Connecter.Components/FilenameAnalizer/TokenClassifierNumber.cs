/*
 * Marks numeric tokens, plain digits or digits in parentheses, with a number classifier, and flags
 * at most one of them as a potential sequence number. Classify walks the tokens from last to first
 * and inserts each at the front of the new list, so the original order is kept. The flag passed by
 * reference lets only the first number met from the end, which is the last number in the filename,
 * be considered for the sequence mark. That number gets the mark when it is the only token, the
 * final token, or sits next to a classified token.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierNumber : ITokenClassifier
   {
      /// <summary>
      /// Both patterns are anchored, so "12" and "(12)" match but "12a" does not.
      /// </summary>
      private readonly Regex[] mRegexes = new[]
                                                  {
                                                     new Regex(@"^\d+$"),
                                                     new Regex(@"^\(\d+\)$")
                                                  };

      public void Classify(TokenClassifierContext context)
      {
         if (context.Options.DisableNumberClassification)
         {
            return;
         }

         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         Boolean allowToApplyPotentialSequence = true;

         // Walking backwards makes the last number in the filename the one offered the sequence
         // flag.
         for (int currentTokenIndex = filenameTokens.Count() - 1; currentTokenIndex >= 0; currentTokenIndex--)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (!currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(filenameTokens, currentTokenIndex, ref allowToApplyPotentialSequence);

               if (classifierResult.IsClassifierApplied)
               {
                  currentToken = classifierResult.OutputToken;
               }
            }

            // Inserting at index 0 undoes the reverse walk, so the new list keeps the original
            // order.
            newTokens.Insert(0, currentToken);
         }

         context.Tokens = newTokens;
      }

      private ApplyClassifierResult TryToApplyClassifier(List<Token> filenameTokens, Int32 currentTokenIndex, ref Boolean isEnabledToApplyPotentialSequence)
      {
         var result = new ApplyClassifierResult();

         if (this.IsTokenNumber(filenameTokens[currentTokenIndex]))
         {
            Token currentToken = filenameTokens[currentTokenIndex];
            NumberClassifier classifier;

            if (isEnabledToApplyPotentialSequence && this.CanApplyPotentialSequence(filenameTokens, currentTokenIndex))
            {
               classifier = new NumberClassifier(currentToken.Name, true);
            }
            else
            {
               classifier = new NumberClassifier(currentToken.Name, false);
            }

            // The classifier is assigned to the existing token object in place instead of to a new
            // token.
            currentToken.AssignClassifier(classifier);
            result.OutputToken = currentToken;
            result.IsClassifierApplied = true;
            // Cleared after any number, whether or not it got the sequence flag, so earlier
            // numbers always get false. Example: for "chair", "2", "(3)" the "(3)" is last and
            // flagged, and "2" is then classified without the flag.
            isEnabledToApplyPotentialSequence = false;
         }

         return result;
      }

      private Boolean CanApplyPotentialSequence(List<Token> filenameTokens, Int32 tokenIndex)
      {
         return this.IsSingleToken(filenameTokens) ||
                  this.IsTokenTheLastOne(filenameTokens, tokenIndex) ||
                  this.HasClassifiedNeighbor(filenameTokens, tokenIndex);
      }

      private Boolean IsTokenNumber(Token token)
      {
         return this.mRegexes.Any(r => token.IsMatchingRegex(r));
      }

      private Boolean IsSingleToken(List<Token> filenameTokens)
      {
         return filenameTokens.Count == 1;
      }

      private Boolean IsTokenTheFirstOne(Int32 tokenIndex)
      {
         return tokenIndex == 0;
      }

      private Boolean IsTokenTheLastOne(List<Token> filenameTokens, Int32 tokenIndex)
      {
         return tokenIndex == filenameTokens.Count - 1;
      }

      private Boolean HasClassifiedNeighbor(List<Token> filenameTokens, Int32 tokenIndex)
      {
         Boolean hasClassifiedNeighbor = false;

         // The index guards keep both neighbour lookups inside the list.
         if (!this.IsTokenTheFirstOne(tokenIndex) && this.IsPreviousTokenClassified(filenameTokens, tokenIndex))
         {
            hasClassifiedNeighbor = true;
         }

         if (!this.IsTokenTheLastOne(filenameTokens, tokenIndex) && this.IsNextTokenClassified(filenameTokens, tokenIndex))
         {
            hasClassifiedNeighbor = true;
         }

         return hasClassifiedNeighbor;
      }

      private Boolean IsPreviousTokenClassified(List<Token> filenameTokens, Int32 tokenIndex)
      {
         Int32 previousTokenIndex = tokenIndex - 1;
         return filenameTokens[previousTokenIndex].IsClassified;
      }

      private Boolean IsNextTokenClassified(List<Token> filenameTokens, Int32 tokenIndex)
      {
         Int32 nextTokenIndex = tokenIndex + 1;
         return filenameTokens[nextTokenIndex].IsClassified;
      }
   }
}
