/*
 * A dictionary of brand names for the classifier. Each brand keeps its name, a BrandClassifier
 * built from that name, and the name split into tokens with the dictionary's delimiters. The
 * tokens let multi-word names be matched against file-name tokens.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
	internal class Brand : ITokenClassifierDictionaryEntity
	{
		public ClassifierType ClassifierType { get; private set; }
		public string Name { get; private set; }
		public List<Token> Tokens { get; private set; }

		public Brand(ClassifierType classifierType, string name, char[] delimiters)
		{
			ClassifierType = classifierType;
			Name = name;
			// Pre-split so the name can be compared token by token; a name with no text gives an
			// empty list.
			Tokens = Tokenizer.Tokenize(Name, delimiters);
		}

		public override string ToString() => Name;
	}

	//----

	internal class TokenClassifierDictionaryBrand : ITokenClassifierDictionary
	{
		public IEnumerable<ITokenClassifierDictionaryEntity> Entities => mEntities;
		public ClassifierTypeID Type { get; private set; }

		public TokenClassifierDictionaryBrand(char[] delimiters)
		{
			mDelimiters = delimiters;
			mEntities = new List<ITokenClassifierDictionaryEntity>();
			Type = ClassifierTypeID.Brand;
		}

		/// <summary>
		/// Only the first string is used; any further strings are ignored. A call with no strings
		/// stores a brand with an empty name and no tokens.
		/// </summary>
		public ITokenClassifierDictionaryEntity AddEntity(params string[] text)
		{
			string brandName = string.Empty;
			if (text.Any())
			{
				brandName = text.First();
			}

			BrandClassifier brandClassifier = new BrandClassifier(brandName);
			Brand brand = new Brand(brandClassifier, brandName, mDelimiters);
			mEntities.Add(brand);
			return brand;
		}

		//----

		private char[] mDelimiters;
		private List<ITokenClassifierDictionaryEntity> mEntities;
	}
}
