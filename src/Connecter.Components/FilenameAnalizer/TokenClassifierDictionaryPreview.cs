/*
 * A dictionary of preview keywords for the classifier. Entries keep only a name and share the
 * ClassifierTypes.Preview type. They are not split into tokens, so each keyword stands for exactly
 * one file-name token.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.FilenameAnalizer
{
	internal class Preview : ITokenClassifierDictionaryEntity
	{
		public ClassifierType ClassifierType { get; private set; }
		public string Name { get; private set; }

		public Preview(ClassifierType classifierType, string name)
		{
			ClassifierType = classifierType;
			Name = name;
		}

		public override string ToString() => Name;
	}

	//----

	internal class TokenClassifierDictionaryPreview : ITokenClassifierDictionary
	{
		public IEnumerable<ITokenClassifierDictionaryEntity> Entities => mEntities;
		public ClassifierTypeID Type { get; private set; }

		public TokenClassifierDictionaryPreview()
		{
			mEntities = new List<ITokenClassifierDictionaryEntity>();
			Type = ClassifierTypeID.Preview;
		}

		/// <summary>
		/// Uses only the first string; a call with no strings adds an entry with an empty name.
		/// </summary>
		public ITokenClassifierDictionaryEntity AddEntity(params string[] text)
		{
			string displayName = string.Empty;
			if(text.Any())
			{
				displayName = text.First();
			}
			Preview preview = new Preview(ClassifierTypes.Preview, displayName);
			mEntities.Add(preview);
			return preview;
		}

		//----

		private List<ITokenClassifierDictionaryEntity> mEntities;
	}
}
