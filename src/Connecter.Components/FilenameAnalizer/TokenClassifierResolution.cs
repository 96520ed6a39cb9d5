/*
 * Tags the first unclassified token made only of digits followed by a lowercase "k", such as "4k"
 * or "16k", with a resolution classifier named after the token. The token object is changed in
 * place, and later tokens are copied unchanged.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierResolution : ITokenClassifier
   {
      private readonly Regex regex = new Regex(@"^\d+k$");

      public void Classify(TokenClassifierContext context)
      {
         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified && currentToken.IsMatchingRegex(this.regex))
            {
               var classifier = new ResolutionClassifier(currentToken.Name);
               currentToken.AssignClassifier(classifier);

               // Only one resolution is tagged per filename.
               isEnabledToClassify = false;
            }

            newTokens.Add(currentToken);
         }

         context.Tokens = newTokens;
      }
   }
}
