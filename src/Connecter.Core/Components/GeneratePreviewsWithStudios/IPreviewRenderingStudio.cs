/*
 * Read-only description of a preview rendering studio: identity, version, authorship, renderer,
 * file names and path, origin flags, download location and preview source.
 */
using System;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IPreviewRenderingStudio
	{
		Guid Guid { get; }
		VersionInfo Version { get; }
		string Name { get; }
		string Author { get; }
		string Description { get; }
		DateTime CreatedAt { get; }

		RendererInfo Renderer { get; }

		FileName StudioFileName { get; }
		FilePath StudioFilePath { get; }

		FileName PreviewFileName { get; }

		bool IsUserAdded { get; }
		bool IsDownloaded { get; }
		string DownloadUrl { get; }

		RenderingStudioPreviewSource PreviewSource { get; }
	}
}
