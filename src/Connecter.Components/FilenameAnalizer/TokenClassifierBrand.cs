/*
 * Replaces the first run of unclassified filename tokens that matches a brand from the context's
 * brand dictionary with one new brand-classified token named after the brand. Classify walks the
 * token list once and asks TryToApplyClassifier at each position until one match succeeds. After
 * that it copies the remaining tokens unchanged and swaps the rebuilt list into the context.
 * Brands are tried in dictionary order, so the first entry whose token sequence fits wins.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   internal class TokenClassifierBrand : ITokenClassifier
   {
      public void Classify(TokenClassifierContext context)
      {
         // Without a brand dictionary the pass leaves the context untouched.
         ITokenClassifierDictionary brands = this.GetBrands(context);

         if (brands == null)
            return;

         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         // Cleared after the first success, so at most one brand is recognised per filename.
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(brands, filenameTokens, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // Skips the extra source tokens that were merged, and the loop's own
                     // increment covers the last one; for a three-token brand the index moves by 2
                     // here, then by 1.
                     currentTokenIndex += classifierResult.OutputFromMultipleTokensCount - 1;
                  }
               }
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }

      private ITokenClassifierDictionary GetBrands(TokenClassifierContext context)
      {
         return context.Dictionaries.FirstOrDefault(d => d.Type == ClassifierTypeID.Brand);
      }

      private ApplyClassifierResult TryToApplyClassifier(ITokenClassifierDictionary brands, List<Token> filenameTokens, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         foreach (Brand brand in brands.Entities)
         {
            // The window length equals the brand's own token count, and an empty window is skipped
            // rather than compared.
            var tokensSequence = filenameTokens.GetTokensRange(currentTokenIndex, brand.Tokens.Count());
            if (!tokensSequence.IsEmpty())
            {
               result = this.TryToClassify(tokensSequence, brand);
               if (result.IsClassifierApplied)
               {
                  break;
               }
            }
         }

         return result;
      }

      private ApplyClassifierResult TryToClassify(List<Token> filenameTokensSequence, Brand brand)
      {
         var result = new ApplyClassifierResult();
         if (filenameTokensSequence.MatchByName(brand.Tokens))
         {
            var token = new Token(brand.Name);
            var classifier = new BrandClassifier(brand.Name);

            token.AssignClassifier(classifier);
            result.OutputToken = token;
            // A single-token match still yields a new token, but the caller only advances past
            // extra tokens when more than one was consumed.
            result.IsOutputFromMultipleTokens = filenameTokensSequence.Count > 1;
            result.OutputFromMultipleTokensCount = filenameTokensSequence.Count;
            result.IsClassifierApplied = true;
         }

         return result;
      }
   }
}
