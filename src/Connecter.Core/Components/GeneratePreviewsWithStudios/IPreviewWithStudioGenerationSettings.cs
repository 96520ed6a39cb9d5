/*
 * Options for studio preview generation: two warning-suppression flags and a timeout interval.
 */
using System;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IPreviewWithStudioGenerationSettings
	{
		bool IgnoreMissingExternalFilesWarnings { get; }
		bool IgnoreMissingPluginsWarnings { get; }

		TimeSpan TimeoutInterval { get; }
	}
}
