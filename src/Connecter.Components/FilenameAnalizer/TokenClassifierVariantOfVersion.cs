/*
 * Tags every unclassified token made of "v", one or two digits and one lowercase letter, such as
 * "v2a" or "v10c", with the sequential variant-of-version classifier in place. Unlike the
 * first-match passes there is no stop flag, so several tokens can be tagged.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierVariantOfVersion : ITokenClassifier
   {
      private readonly Regex regex = new Regex(@"^(v)\d{1,2}[a-z]$");

      public void Classify(TokenClassifierContext context)
      {
         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (!currentToken.IsClassified && currentToken.IsMatchingRegex(this.regex))
            {
               currentToken.AssignClassifier(ClassifierTypes.VariantOfVersionSequential);
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }
   }
}
