/*
 * Replaces the first run of unclassified tokens that matches a texture from the context's texture
 * dictionary with one new token named after the texture and carrying a texture classifier. The
 * public Classify checks the option switch and the dictionary, then hands the token list to a
 * private overload. That overload rebuilds the list and returns it for the context. Textures are
 * tried in dictionary order, each against a window as long as its own token list.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   internal class TokenClassifierTexture : ITokenClassifier
   {
      public void Classify(TokenClassifierContext context)
      {
         // The switch is checked before the dictionary lookup, so a disabled pass does no lookup
         // at all.
         if (context.Options.DisableTextureClassification)
            return;

         ITokenClassifierDictionary texturesDictionary = this.GetTexturesDictionary(context);

         if (texturesDictionary == null)
            return;

         context.Tokens = this.Classify(context.Tokens, texturesDictionary);
      }

      private List<Token> Classify(List<Token> filenameTokens, ITokenClassifierDictionary texturesDictionary)
      {
         var newTokens = new List<Token>();
         // Cleared after the first match, so at most one texture is recognised per filename.
         Boolean isEnabledToClassify = true;

         for (Int32 currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count; currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(texturesDictionary, filenameTokens, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // Skips the merged tokens after the first; a three-token texture advances the
                     // index by 2 plus the loop step.
                     currentTokenIndex += classifierResult.OutputFromMultipleTokensCount - 1;
                  }
               }
            }

            newTokens.Add(currentToken);
         }

         return newTokens;
      }

      private ITokenClassifierDictionary GetTexturesDictionary(TokenClassifierContext context)
      {
         return context.Dictionaries.FirstOrDefault(d => d.Type == ClassifierTypeID.Texture);
      }

      private ApplyClassifierResult TryToApplyClassifier(ITokenClassifierDictionary textures, List<Token> filenameTokens, Int32 currentTokenIndex)
      {
         var result = new ApplyClassifierResult();

         foreach (Texture texture in textures.Entities)
         {
            var tokensSequence = filenameTokens.GetTokensRange(currentTokenIndex, texture.Tokens.Count);
            // Empty windows are skipped instead of compared.
            if (!tokensSequence.IsEmpty())
            {
               result = this.TryToClassify(tokensSequence, texture);
               if (result.IsClassifierApplied)
               {
                  break;
               }
            }
         }

         return result;
      }

      private ApplyClassifierResult TryToClassify(List<Token> filenameTokensSequence, Texture texture)
      {
         var result = new ApplyClassifierResult();
         if (filenameTokensSequence.MatchByName(texture.Tokens))
         {
            var token = new Token(texture.Name);
            var classifier = new TextureClassifier(texture.Name);

            token.AssignClassifier(classifier);
            result.OutputToken = token;
            // The caller skips ahead only when more than one source token was consumed.
            result.IsOutputFromMultipleTokens = filenameTokensSequence.Count > 1;
            result.OutputFromMultipleTokensCount = filenameTokensSequence.Count;
            result.IsClassifierApplied = true;
         }

         return result;
      }
   }
}
