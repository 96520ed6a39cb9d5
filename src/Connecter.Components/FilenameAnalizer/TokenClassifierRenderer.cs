/*
 * Replaces the first run of unclassified tokens that matches any alias of a renderer in the
 * context's renderer dictionary with one token carrying that renderer's classifier. Renderers, and
 * then their aliases, are tried in dictionary order. Each alias is compared against a window of as
 * many tokens as it has, and the first match ends both loops. The new token is named after the
 * renderer held by the classifier, not after the matched alias text, so different aliases of one
 * renderer produce the same name.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   internal class TokenClassifierRenderer : ITokenClassifier
   {
      public void Classify(TokenClassifierContext context)
      {
         ITokenClassifierDictionary renderers = this.GetRenderers(context);

         if ( renderers == null)
            return;

         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         // Cleared after the first match, so a filename yields at most one renderer.
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(renderers, filenameTokens, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // Skips the extra merged tokens; a two-token alias moves the index by 1
                     // beyond the loop's own step.
                     currentTokenIndex += classifierResult.OutputFromMultipleTokensCount - 1;
                  }
               }
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }

      private ITokenClassifierDictionary GetRenderers(TokenClassifierContext context)
      {
         return context.Dictionaries.FirstOrDefault(d => d.Type == ClassifierTypeID.Renderer);
      }

      private ApplyClassifierResult TryToApplyClassifier(ITokenClassifierDictionary renderers, List<Token> filenameTokens, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         foreach (Renderer renderer in renderers.Entities)
         {
            foreach (Alias alias in renderer.Aliases)
            {
               var tokensSequence = filenameTokens.GetTokensRange(currentTokenIndex, alias.Tokens.Count());
               if (!tokensSequence.IsEmpty())
               {
                  result = this.TryToClassify(tokensSequence, alias, renderer);
                  if (result.IsClassifierApplied)
                  {
                     break;
                  }
               }
            }

            // The inner break only leaves the alias loop, so the result is checked again to stop
            // scanning further renderers.
            if (result.IsClassifierApplied)
            {
               break;
            }
         }

         return result;
      }

      private ApplyClassifierResult TryToClassify(List<Token> filenameTokensSequence, Alias alias, Renderer renderer)
      {
         var result = new ApplyClassifierResult();

         if (filenameTokensSequence.MatchByName(alias.Tokens))
         {
            // The cast requires the renderer's classifier type to be a RendererClassifier; any
            // other type throws InvalidCastException here.
            var renderrClassifierType = (RendererClassifier)renderer.ClassifierType;
            var outputTokenName = renderrClassifierType.Renderer.Name;
            var token = new Token(outputTokenName);

            token.AssignClassifier(renderer.ClassifierType);
            result.OutputToken = token;
            result.IsOutputFromMultipleTokens = filenameTokensSequence.Count > 1;
            result.OutputFromMultipleTokensCount = filenameTokensSequence.Count;
            result.IsClassifierApplied = true;
         }

         return result;
      }
   }
}
