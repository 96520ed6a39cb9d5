/*
 * Splits a file name into tokens and labels each token by running a fixed chain of classifier
 * passes over them. The constructor builds three lookup dictionaries (renderer names, preview
 * words, texture names) and keeps default options. Analize tokenizes the name on underscore,
 * hyphen and space, wraps the tokens, dictionaries and options in a shared context, and hands it
 * to the classifier. It returns the context's token list, which a pass may have replaced with a
 * new one.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Components.FilenameAnalizer
{
	/// <summary>
	/// Under MEF, NonShared makes the container build a new analyzer, with fresh dictionaries, for
	/// each import.
	/// </summary>
	[Export(typeof(IFilenameAnalizer))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class FilenameAnalizer : IFilenameAnalizer
	{
		/// <summary>
		/// Built once per instance and shared, unchanged, by every Analize call through the
		/// classifier context.
		/// </summary>
		public IEnumerable<ITokenClassifierDictionary> Dictionaries { get; private set; }

		public FilenameAnalizer() : this(AnalizeFilenameOptions.Default())
		{
		}

		public FilenameAnalizer(AnalizeFilenameOptions options)
		{
			Dictionaries = new ITokenClassifierDictionary[]
			{
				CreateDictionaryRenderer(),
				CreateDictionaryPreview(),
				CreateDictionaryTexture(),
			};
			mOptions = options;
		}

		/// <summary>
		/// A null name gives an empty list, and an empty token list is returned without
		/// classifying. Null options fall back to those given at construction, e.g. the defaults
		/// from the parameterless constructor.
		/// </summary>
		public IReadOnlyList<Token> Analize(string fileName, AnalizeFilenameOptions options)
		{
			if(fileName == null)
			{
				return new List<Token>();
			}

			List<Token> tokens = Tokenize(fileName);
			if (tokens.IsNotEmpty())
			{
				AnalizeFilenameOptions analizeOptions = (options == null ? mOptions : options);
				tokens = Classify(tokens, analizeOptions);
			}
			return tokens;
		}

		//----

		private List<Token> Tokenize(string fileName)
		{
			return Tokenizer.Tokenize(fileName, mFilenameDelimiters);
		}

		//----

		private List<Token> Classify(List<Token> tokens, AnalizeFilenameOptions options)
		{
			// The passes may swap the context's list, so the result must be read back from the
			// context and not from the list passed in.
			TokenClassifierContext context = new TokenClassifierContext(tokens, Dictionaries, options);
			mTokenClassifier.Classify(context);
			return context.Tokens;
		}

		//----

		private ITokenClassifierDictionary CreateDictionaryRenderer()
		{
			// The first string of each call is the display name and the rest are aliases. Every
			// alias is also split on space and hyphen, so V-Ray is stored as the tokens V and Ray.
			TokenClassifierDictionaryRenderer result = new TokenClassifierDictionaryRenderer(mDictionaryEntityDelimiters);
			result.AddEntity("V-Ray", "VRay", "VR");
			result.AddEntity("Mental Ray", "MR", "MentalRay");
			result.AddEntity("Maxwell", "MW");
			result.AddEntity("Corona", "CO");
			result.AddEntity("Iray", "IR");
			result.AddEntity("Indigo", "IN");
			result.AddEntity("Brazil", "BR");
			result.AddEntity("Scanline", "SC");
			result.AddEntity("Fryrender", "FR");
			result.AddEntity("Final Render", "FI");
			result.AddEntity("Octane", "OCT");
			result.AddEntity("Arion", "AR");
			result.AddEntity("Thea Render", "TH", "TheaRender");
			result.AddEntity("FStorm", "FS");
			result.AddEntity("Cineman", "CM");
			result.AddEntity("ProRenderer", "PRO");
			result.AddEntity("Redshift", "RS");
			result.AddEntity("Arnold", "ARN");
			result.AddEntity("Standard", "STD");
			result.AddEntity("Software", "SF");
			result.AddEntity("Hardware", "HW");
			result.AddEntity("Physical", "PHS");
			return result;
		}

		/// <summary>
		/// Each call passes one word; every word gets the same Preview classifier type.
		/// </summary>
		private ITokenClassifierDictionary CreateDictionaryPreview()
		{
			TokenClassifierDictionaryPreview result = new TokenClassifierDictionaryPreview();
			result.AddEntity("p");
			result.AddEntity("pr");
			result.AddEntity("prv");
			result.AddEntity("prvw");
			result.AddEntity("prev");
			result.AddEntity("preview");
			result.AddEntity("previews");
			result.AddEntity("render");
			result.AddEntity("renders");
			result.AddEntity("rend");
			result.AddEntity("view");
			result.AddEntity("views");
			return result;
		}

		private ITokenClassifierDictionary CreateDictionaryTexture()
		{
			TokenClassifierDictionaryTexture result = new TokenClassifierDictionaryTexture(mDictionaryEntityDelimiters);
			foreach(var textureName in PbrMapNamesRegistry.AllTextures)
			{
				result.AddEntity(textureName);
			}
			// Added after every registry name, so it is the last texture entry.
			result.AddEntity("s");
			return result;
		}
		
		//----

		private readonly char[] mFilenameDelimiters = new char[] { '_', '-', ' ' };
		/// <summary>
		/// Used only to split dictionary entries; unlike the file-name delimiters it leaves out the
		/// underscore.
		/// </summary>
		private readonly char[] mDictionaryEntityDelimiters = new char[] { ' ', '-' };

		/// <summary>
		/// Holds the ordered list of passes; created per analyzer and reused for each Analize call.
		/// </summary>
		private readonly TokenClassifier mTokenClassifier = new TokenClassifier();

		/// <summary>
		/// Used whenever Analize receives null options.
		/// </summary>
		private readonly AnalizeFilenameOptions mOptions;
	}
}
