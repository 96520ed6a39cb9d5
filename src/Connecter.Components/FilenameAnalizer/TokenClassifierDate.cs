/*
 * Recognises dates in filename tokens and replaces the first one found with a date-classified
 * token that keeps the original text. Each unclassified position is first parsed on its own
 * against the full format list. If the token contains a digit, windows of three and then two
 * adjacent tokens are joined and parsed, and finally the token alone is tried as a bare year. Any
 * parse also has to put its year inside the 1999 to 2100 window, and the pass can be switched off
 * through the context options.
 */
namespace Connecter.Components.FilenameAnalizer
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text.RegularExpressions;

   internal class TokenClassifierDate : ITokenClassifier
   {
      private readonly Regex regexOneOrMoreDigits = new Regex(@"\d+");

      /// <summary>
      /// Tried as a set by DateTime.TryParseExact with the invariant culture, so month names are
      /// matched in English.
      /// </summary>
      private readonly String[] fullDateFormats = new String[] { "ddMMyyyy", "ddMMMyyyy", "ddMMMMyyyy", "MMddyyyy", "MMMddyyyy", "MMMMddyyyy", "yyyyddMM", "yyyyddMMM", "yyyyddMMMM", "yyyyMMdd", "yyyyMMMdd", "yyyyMMMMdd", "dd-MM-yyyy", "dd-MMM-yyyy", "dd-MMMM-yyyy", "MM-dd-yyyy", "MMM-dd-yyyy", "MMMM-dd-yyyy", "yyyy-dd-MM", "yyyy-dd-MMM", "yyyy-dd-MMMM", "yyyy-MM-dd", "yyyy-MMM-dd", "yyyy-MMMM-dd", "dd.MM.yyyy", "dd.MMM.yyyy", "dd.MMMM.yyyy", "MM.dd.yyyy", "MMM.dd.yyyy", "MMMM.dd.yyyy", "yyyy-dd-MM", "yyyy-dd-MMM", "yyyy-dd-MMMM", "yyyy.MM.dd", "yyyy.MMM.dd", "yyyy.MMMM.dd", "ddMM", "ddMMM", "ddMMMM", "MMdd", "MMMdd", "MMMMdd", "MMyyyy", "MMMyyyy", "MMMMyyyy", "yyyyMM", "yyyyMMM", "yyyyMMMM", "dd-MM", "dd-MMM", "dd-MMMM", "MM-dd", "MMM-dd", "MMMM-dd", "MM-yyyy", "MMM-yyyy", "MMMM-yyyy", "yyyy-MM", "yyyy-MMM", "yyyy-MMMM", "dd.MM", "dd.MMM", "dd.MMMM", "MM.dd", "MMM.dd", "MMMM.dd", "MM.yyyy", "MMM.yyyy", "MMMM.yyyy", "yyyy.MM", "yyyy.MMM", "yyyy.MMMM", "dd MM", "dd MMM", "dd MMMM", "MM dd", "MMM dd", "MMMM dd", "MM yyyy", "MMM yyyy", "MMMM yyyy", "yyyy MM", "yyyy MMM", "yyyy MMMM" };
      /// <summary>
      /// Used only as the last fallback for a lone digit token, after the full formats and the
      /// joined windows have failed.
      /// </summary>
      private readonly String[] yearDateFormat = new String[] { "yyyy" };

      private readonly Int32 dateComponentsCountTwo = 2;
      private readonly Int32 dateComponentsCountThree = 3;

      /// <summary>
      /// Bounds passed to IsBetween on the parsed year; for example "1850" as a bare year falls
      /// outside them and stays unclassified.
      /// </summary>
      private readonly Int32 validYearMin = 1999;
      private readonly Int32 validYearMax = 2100;

      public void Classify(TokenClassifierContext context)
      {
         if (context.Options.DisableDateClassification)
            return;

         var newTokens = new List<Token>();
         var filenameTokens = context.Tokens;
         Boolean isEnabledToClassify = true;

         for (int currentTokenIndex = 0; currentTokenIndex < filenameTokens.Count(); currentTokenIndex++)
         {
            Token currentToken = filenameTokens[currentTokenIndex];

            if (isEnabledToClassify && !currentToken.IsClassified)
            {
               ApplyClassifierResult classifierResult = this.TryToApplyClassifier(filenameTokens, currentToken, currentTokenIndex);

               if (classifierResult.IsClassifierApplied)
               {
                  // Only the first date is classified, and later tokens are copied unchanged.
                  isEnabledToClassify = false;
                  currentToken = classifierResult.OutputToken;
                  if (classifierResult.IsOutputFromMultipleTokens)
                  {
                     // Merged tokens beyond the first are skipped, so three joined tokens advance
                     // the index by 2 here plus the loop increment.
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
         ApplyClassifierResult result = this.TryToClassifySingleToken(currentToken, this.fullDateFormats);

         if (result.IsClassifierApplied)
         {
            return result;
         }

         // Only tokens with a digit somewhere go on to the joined-window and year checks.
         if (currentToken.IsMatchingRegex(this.regexOneOrMoreDigits))
         {
            result = this.HandleTokenIsOneOrMoreDigits(filenameTokens, currentToken, currentTokenIndex);
         }

         return result;
      }

      private ApplyClassifierResult HandleTokenIsOneOrMoreDigits(List<Token> filenameTokens, Token currentToken, Int32 currentTokenIndex)
      {
         ApplyClassifierResult result;
         // Longer windows are tried first, so a day-month-year split across three tokens wins over
         // a two-part prefix of it. Example: "12", "05" and "2020" join to "12052020", which
         // parses with "ddMMyyyy" and becomes one token.
         List<Token> tokensSequence = filenameTokens.GetTokensRange(currentTokenIndex, this.dateComponentsCountThree);
         result = this.TryToClassifyMultiTokens(tokensSequence, this.dateComponentsCountThree);
         if (result.IsClassifierApplied)
         {
            return result;
         }

         tokensSequence = filenameTokens.GetTokensRange(currentTokenIndex, this.dateComponentsCountTwo);
         result = this.TryToClassifyMultiTokens(tokensSequence, this.dateComponentsCountTwo);
         if (result.IsClassifierApplied)
         {
            return result;
         }

         result = this.TryToClassifySingleToken(currentToken, this.yearDateFormat);

         return result;
      }

      private ApplyClassifierResult TryToClassifySingleToken(Token currentToken, String[] dateFormats)
      {
         var result = new ApplyClassifierResult();
         DateTime parsedDate;
         if (DateTime.TryParseExact(currentToken.Name, dateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate) && parsedDate.Year.IsBetween(this.validYearMin, this.validYearMax))
         {
            // The output keeps the source text, not a normalised date, because the parsed value is
            // discarded.
            var outputToken = new Token(currentToken.Name);
            var classifier = new DateClassifier(outputToken.Name);

            outputToken.AssignClassifier(classifier);

            result.OutputToken = outputToken;
            result.IsClassifierApplied = true;
         }

         return result;
      }

      private ApplyClassifierResult TryToClassifyMultiTokens(IEnumerable<Token> tokensSequence, Int32 outputTokensCount)
      {
         var toParse = String.Empty;
         foreach (Token token in tokensSequence)
         {
            // Tokens are concatenated with nothing in between, as in the "12052020" example.
            toParse = $"{toParse}{token}";
         }

         ApplyClassifierResult result = this.TryToClassifySingleToken(new Token(toParse), this.fullDateFormats);

         if (result.IsClassifierApplied)
         {
            result.IsOutputFromMultipleTokens = true;
            // The reported count is the window size that was asked for, which the caller uses to
            // skip the consumed tokens.
            result.OutputFromMultipleTokensCount = outputTokensCount;
         }

         return result;
      }
   }
}
