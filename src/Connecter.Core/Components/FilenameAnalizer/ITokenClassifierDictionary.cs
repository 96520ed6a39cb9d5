/*
 * Classifier dictionaries grouped by ClassifierTypeID, each holding entities that expose their
 * ClassifierType.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.FilenameAnalizer
{
	public interface ITokenClassifierDictionary
	{
		IEnumerable<ITokenClassifierDictionaryEntity> Entities { get; }
		ClassifierTypeID Type { get; }

		/// <summary>
		/// params lets a caller pass one or several strings for a single new entity.
		/// </summary>
		ITokenClassifierDictionaryEntity AddEntity(params string[] text);
	}

	public interface ITokenClassifierDictionaryEntity
	{
		ClassifierType ClassifierType { get; }

		string ToString();
	}
}
