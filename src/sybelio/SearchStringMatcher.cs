using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace sybelio
{
    /// <summary>
    /// A case insensitive class which splits a sentence into a string list.
    /// Words in quotes are considered a single element (if the quotes are closed).
    /// It additionally indicated whether a given string has one of the words in
    /// the original string or contains all of them.
    /// </summary>
    public class SearchStringMatcher
    {
        private string m_searchSentence;
        /// <summary>
        /// Starts empty, so a matcher built from a null or empty string matches with no words.
        /// </summary>
        private List<string> m_wordsList = new List<string>();

        /// <summary>
        /// Gets or sets the search sentence.
        /// </summary>
        public string SearchSentence
        {
            get
            {
                return m_searchSentence;
            }
            set
            {
                m_searchSentence = value;
                // The word list is rebuilt on every set.
                SplitSentenceToWords();
            }
        }

        /// <summary>
        /// Extracts the string between quotes from a given string.
        /// </summary>
        /// <param name="sentence">The sentence.</param>
        /// <returns>A value indicating whether the sentence has quotes with
        /// enough content or not.</returns>
        private string extractBetweenQuotes(ref string sentence)
        {
            // Only the first pair of quotes is taken. With fewer than two quotes left it returns
            // null, which ends the caller's loop, and an unclosed quote stays in the sentence.
            int idQuoteIndex = sentence.IndexOf('\"');
            if (idQuoteIndex < 0)
            {
                return null;
            }

            int secQuoteIndex = sentence.IndexOf('\"', idQuoteIndex + 1);
            if (secQuoteIndex < 0)
            {
                return null;
            }

            int length = secQuoteIndex - idQuoteIndex;
            string wordInQuotes = sentence.Substring(idQuoteIndex + 1, length - 1);

            // For a "b c" d the phrase is b c and the sentence becomes a, three spaces, d. The
            // inserted space keeps x"y"z from joining into xz.
            sentence = sentence.Remove(idQuoteIndex, length + 1);
            sentence = sentence.Insert(idQuoteIndex, " ");
            return wordInQuotes;
        }

        /// <summary>
        /// Strip multiple spaces from the given string.
        /// It replaces all white space which is more than one single space.
        /// So strings like "ab c", which contains one space will not be changed,
        /// while a string like "ab  c" will have all occurrences of multiple spaces
        /// replaced by a single space.
        /// </summary>
        /// <param name="sentence">The sentence.</param>
        /// <returns>The sentence without multiple spaces.</returns>
        private string stripMultipleSpaces(string sentence)
        {
            // \s+ also matches a single tab or newline, so every whitespace run becomes exactly
            // one space.
            string pattern = @"\s+";
            string replacement = " ";

            Regex regex = new Regex(pattern);
            return regex.Replace(sentence, replacement);
        }

        /// <summary>
        /// Strip leading and trailing spaces if exists.
        /// </summary>
        /// <param name="sentence">The sentence.</param>
        /// <returns></returns>
        private string stripLeadingAndTrailingSpaces(string sentence)
        {
            // strip leading and trailing spaces if exists
            string strippedSentence = sentence.TrimStart(new char[] { ' ' });
            strippedSentence = strippedSentence.TrimEnd(new char[] { ' ' });
            return strippedSentence;
        }

        /// <summary>
        /// Strips the escape chars from the sentence.
        /// Mainly used to change a '_' char to a space character.
        /// </summary>
        /// <param name="sentence">The sentence.</param>
        /// <returns>The sentence with the escape chars replaced accordingly.</returns>
        private string stripEscapeChars(string sentence)
        {
            return sentence.Replace("_", " ");
        }

        /// <summary>
        /// Splits the sentence to words list.
        /// </summary>
        private void SplitSentenceToWords()
        {
            //List for words in quotation marks 
            List<string> wordsInQuotations = new List<string>();
            
            string word = null;

            // search words in quotes
            string remainingSentence = SearchSentence;
            // Runs are collapsed before quotes are extracted, so a quoted "a   b" becomes the
            // phrase a b.
            remainingSentence = stripMultipleSpaces(remainingSentence);
            do
            {
                word = extractBetweenQuotes(ref remainingSentence);
                // Empty quotes give an empty, non-null word. It is skipped, but the loop goes on
                // to the next pair.
                if (word != null && word.Length > 0)
                {
                    // Only spaces are trimmed. After the collapse above, no other whitespace is
                    // left.
                    word = stripLeadingAndTrailingSpaces(word);
                    wordsInQuotations.Add(word);
                }
            }
            while (word != null);

            List<string> wordList = new List<string>();

            // search words out of quotes
            remainingSentence = stripEscapeChars(remainingSentence);
            // Words are runs of letters, digits and underscores. Punctuation and a leftover
            // unclosed quote separate them.
            Regex nonStrictWordsFinder = new Regex(@"\b\w+\b");
            for (Match match = nonStrictWordsFinder.Match(remainingSentence); match.Success; match = match.NextMatch())
            {
                word = match.Value;

                wordList.Add(word);
            }

            // add all words in quotations to words list ( will be searched strictly for multiple words)
            m_wordsList = new List<string>(wordsInQuotations);

            // add all single words to words lists ( will be searched for allocated )
            m_wordsList.AddRange(wordList);
        }

        /// <summary>
        /// Counts how many of the sentence's words appear in the given string to match.
        /// </summary>
        /// <param name="strToMatch">The string to match.</param>
        /// <returns>The number of matching words.</returns>
        public int MatchString(string strToMatch)
        {
            int resultMatchesCounter = 0;

            foreach (string word in m_wordsList)
            {
                // Regex.Escape makes the word literal, so this is a case-insensitive substring
                // test: cat matches Concatenate. Each duplicate word in the list counts again.
                if (Regex.Match(strToMatch, Regex.Escape(word), RegexOptions.IgnoreCase).Success)
                {
                    resultMatchesCounter++;
                }
            }
            return resultMatchesCounter;
        }

        /// <summary>
        /// Determines whether all words in the sentence are found in the given string to match.
        /// </summary>
        /// <param name="strToMatch">The string to match.</param>
        /// <returns>True if all words in the sentence appear in the string, otherwise false.</returns>
        public bool MatchStringByAllWords(string strToMatch)
        {
            int resultMatchesCounter = MatchString(strToMatch);
            // An empty word list gives 0 == 0, so an empty search matches every string.
            return m_wordsList.Count == resultMatchesCounter;
        }

        public static SearchStringMatcher FromString(string searchStr)
        {
            SearchStringMatcher matcher = new SearchStringMatcher();
            // For null or empty input SearchSentence stays null and no split runs.
            if (string.IsNullOrEmpty(searchStr))
            {
                return matcher;
            }
            matcher.SearchSentence = searchStr;
            return matcher;
        }
    }
}
