/*
 * Represents one named piece of a filename together with an optional classifier. Callers test the
 * lowercased name against regexes, find the name in larger text without regard to case, cut it out
 * of that text, read it as an integer, and later swap its classifier. Clone gives a copy whose
 * classifier is cloned too, so changes to one do not reach the other.
 */
using System.Text.RegularExpressions;

namespace Connecter.Components.FilenameAnalizer {
	public class Token {

		public static Token Empty() {
			return new Token(string.Empty);
		}

		public static Token EmptyWithClassifier(ClassifierType classifierType) {
			return new Token(string.Empty, classifierType);
		}

		public string Name { get; private set; }

		public ClassifierType ClassifierType { get; private set; }

		public bool IsClassified {
			// Only true once a classifier is set; the one-argument constructor leaves it null.
			get { return this.ClassifierType != null; }
		}

		public Token(string name) {
			this.Name = name;
		}

		public Token(string name, ClassifierType classifierType) {
			this.Name = name;
			this.ClassifierType = classifierType;
		}

		public void AssignClassifier(ClassifierType classifierType) {
			this.ClassifierType = classifierType;
		}

		public bool IsMatchingRegex(Regex regex) {
			// The name is lowercased first, so the pattern must be written for lowercase text.
			return regex.IsMatch(this.Name.ToLower());
		}

		public string GetValueInText(string text) {
			// Each space in Name becomes a character class, so "a b" matches one character between
			// "a" and "b". Other regex metacharacters in Name are matched literally. Returns "" when
			// nothing matches.
			Match match = Regex.Match(text, Regex.Escape(Name).Replace("\\ ", "[\\W+\\S+]"), RegexOptions.IgnoreCase);
			return match.Value;
		}

		public string RemoveFromText(string text) {
			string matchedText = GetValueInText(text);
			if(StringUtil.IsNullOrEmpty(matchedText)) {
				return text;
			}

			int startIndex = text.IndexOf(matchedText);
			if(startIndex < 0) {
				return text;
			}

			// Replace drops every occurrence, then the single character just before where the
			// first one began is removed too. Example: "ab-12-cd" with token "12" has startIndex
			// 3, becomes "ab--cd", then "ab-cd".
			string result = text.Replace(matchedText, string.Empty);
			if(StringUtil.IsNullOrEmpty(result)) {
				return string.Empty;
			}

			return TrimCharsBeforeToken(result, startIndex);
		}

		public int ParseToInteger() {
			return int.Parse(Name);
		}

		public bool TryParseToInteger(out int value) {
			if(StringUtil.IsNotNullOrEmpty(Name) && int.TryParse(Name, out value)) {
				return true;
			}

			// A failed parse reports int.MinValue rather than 0.
			value = int.MinValue;
			return false;
		}

		public bool HasSameIntegerNumberAs(Token other) {
			int thisInteger = 0;
			int otherInteger = 0;
			// Both names must parse, so two non-numeric tokens are never equal here.
			return this.TryParseToInteger(out thisInteger) && other.TryParseToInteger(out otherInteger) && (thisInteger == otherInteger);
		}

		public void ChangeClassifierTypeToUnclassified() {
			ClassifierType = new UnclassifiedClassifier(this.Name);
		}

		public void TryChangeClassifierTypeToSequentialNumber() {
			// Only Number classifiers are switched; any other type is left as it is.
			if(ClassifierType.Type == ClassifierTypeID.Number) {
				ClassifierType = new SequentialNumberClassifier();
			}
		}

		private string TrimCharsBeforeToken(string text, int tokenStartIndex) {
			if(tokenStartIndex > 0) {
				text = text.Remove(tokenStartIndex - 1, 1);
			}
			return text;
		}

		public Token Clone() {
			// A null classifier stays null in the copy.
			return new Token(this.Name, this.ClassifierType == null ? null : this.ClassifierType.Clone());
		}

		public override string ToString() {
			return this.Name;
		}

	}

}
