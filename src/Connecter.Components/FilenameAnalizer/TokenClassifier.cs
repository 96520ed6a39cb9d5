/*
 * Runs every classification pass in a fixed order over one shared context. Each pass sees the
 * labels that earlier passes assigned, and the version pass classifies only tokens that are still
 * unclassified. The dictionary-driven passes come first and the Unclassified pass comes last.
 */
using System.Collections.Generic;

namespace Connecter.Components.FilenameAnalizer
{
	// data-driven approach to token classification
	internal class TokenClassifier
	{
		internal TokenClassifier()
		{
			mClassifiers = new List<ITokenClassifier>();
			mClassifiers.Add(new TokenClassifierRenderer());
			mClassifiers.Add(new TokenClassifierPreview());
			mClassifiers.Add(new TokenClassifierTexture());
			mClassifiers.Add(new TokenClassifierResolution());
			mClassifiers.Add(new TokenClassifierVersion());
			mClassifiers.Add(new TokenClassifierVariant());
			mClassifiers.Add(new TokenClassifierVariantOfVersion());
			mClassifiers.Add(new TokenClassifierCollection());
			mClassifiers.Add(new TokenClassifierDate());
			mClassifiers.Add(new TokenClassifierNumber());
			mClassifiers.Add(new TokenClassifierUnclassified());
		}

		/// <summary>
		/// Passes run in sequence on the same context, and any pass may replace context.Tokens for
		/// the passes that follow.
		/// </summary>
		internal void Classify(TokenClassifierContext context)
		{
			foreach (var classifier in mClassifiers)
			{
				classifier.Classify(context);
			}
		}

		//----

		private List<ITokenClassifier> mClassifiers;
	}
}
