/*
 * A dictionary of renderers for the classifier. Each entry holds a RendererClassifier and a list
 * of aliases. Every alias is pre-split into tokens so that multi-word spellings can be matched
 * against file-name tokens.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
	internal class Renderer : ITokenClassifierDictionaryEntity
	{
		public ClassifierType ClassifierType { get; private set; }
		public List<Alias> Aliases { get; private set; }

		public Renderer(ClassifierType classifierType, string[] aliases, char[] delimiters)
		{
			ClassifierType = classifierType;
			Aliases = new List<Alias>();

			Alias alias;
			foreach (var name in aliases)
			{
				alias = new Alias(name, delimiters);
				Aliases.Add(alias);
			}
		}

		/// <summary>
		/// Casting is sound because AddEntity always builds the entity with a RendererClassifier.
		/// </summary>
		public override string ToString()
		{
			var rendererClassifier = (RendererClassifier)ClassifierType;
			return rendererClassifier.Renderer.Name;
		}
	}

	//----

	internal class Alias
	{
		public string Name { get; private set; }
		public List<Token> Tokens { get; private set; }

		/// <summary>
		/// E.g. Mental Ray split on space and hyphen gives Mental and Ray.
		/// </summary>
		public Alias(string name, char[] delimiters)
		{
			Name = name;
			Tokens = Tokenizer.Tokenize(Name, delimiters);
		}
	}

	//----

	internal class TokenClassifierDictionaryRenderer : ITokenClassifierDictionary
	{
		public IEnumerable<ITokenClassifierDictionaryEntity> Entities => mEntities;
		public ClassifierTypeID Type { get; private set; }

		public TokenClassifierDictionaryRenderer(char[] delimiters)
		{
			mDelimiters = delimiters;
			mEntities = new List<ITokenClassifierDictionaryEntity>();
			Type = ClassifierTypeID.Renderer;
		}

		/// <summary>
		/// Tries the aliases in order and stops at the first one the renderer registry resolves,
		/// e.g. V-Ray before VRay. If none resolves, the classifier is built with null. All
		/// aliases, including the display name, are stored whether or not they resolved.
		/// </summary>
		public ITokenClassifierDictionaryEntity AddEntity(params string[] aliases)
		{
			Connecter.Model.RendererInfo rendererInfo = null;
			foreach (var alias in aliases)
			{
				rendererInfo = Connecter.Model.Renderers.TryGetRendererByName(alias);
				if(rendererInfo != null)
				{
					break;
				}
			}

			RendererClassifier rendererClassifier = new RendererClassifier(rendererInfo);
			Renderer renderer = new Renderer(rendererClassifier, aliases, mDelimiters);
			mEntities.Add(renderer);
			return renderer;
		}

		//----

		private char[] mDelimiters;
		private List<ITokenClassifierDictionaryEntity> mEntities;
	}
}
