/*
 * A dictionary of texture names for the classifier. Each entry keeps its name, a TextureClassifier
 * built from that name, and the name split into tokens. A hypothetical Ambient-Occlusion would
 * become the tokens Ambient and Occlusion, so it could match a two-token run in a file name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
	internal class Texture : ITokenClassifierDictionaryEntity
	{
		public ClassifierType ClassifierType { get; private set; }
		public string Name { get; private set; }
		public List<Token> Tokens { get; private set; }

		public Texture(ClassifierType classifierType, string name, char[] delimiters)
		{
			ClassifierType = classifierType;
			Name = name;
			Tokens = Tokenizer.Tokenize(Name, delimiters);
		}

		public override string ToString() => Name;
	}

	//----

	internal class TokenClassifierDictionaryTexture : ITokenClassifierDictionary
	{
		public IEnumerable<ITokenClassifierDictionaryEntity> Entities => mEntities;
		public ClassifierTypeID Type { get; private set; }

		public TokenClassifierDictionaryTexture(char[] delimiters)
		{
			mDelimiters = delimiters;
			mEntities = new List<ITokenClassifierDictionaryEntity>();
			Type = ClassifierTypeID.Texture;
		}

		/// <summary>
		/// Only the first string is used. No strings gives an entry with an empty name and no
		/// tokens.
		/// </summary>
		public ITokenClassifierDictionaryEntity AddEntity(params string[] text)
		{
			string textureName = string.Empty;
			if(text.Any())
			{
				textureName = text.First();
			}

			// Each entry gets its own classifier carrying its name.
			TextureClassifier textureClassifier = new TextureClassifier(textureName);
			Texture texture = new Texture(textureClassifier, textureName, mDelimiters);
			mEntities.Add(texture);
			return texture;
		}

		//----

		private char[] mDelimiters;
		private List<ITokenClassifierDictionaryEntity> mEntities;
	}
}
