/*
 * Holds the metadata of a preview rendering studio, together with the local paths and URLs for the
 * studio and its preview image. Two values are computed from other properties: whether the studio
 * file is present locally, and where the preview comes from. A local preview file takes priority
 * over the URLs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Connecter.Common;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.GeneratePreviewsWithStudios;

internal class PreviewRenderingStudio : IPreviewRenderingStudio
{
    public Guid Guid
    {
        get;
        set;
    }

    public VersionInfo Version
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string Author
    {
        get;
        set;
    }

    public string Description
    {
        get;
        set;
    }

    public RendererInfo Renderer
    {
        get;
        set;
    }

    public DateTime CreatedAt
    {
        get;
        set;
    }

    public FileName StudioFileName
    {
        get;
        set;
    }

    public FilePath StudioFilePath
    {
        get;
        set;
    }

    public FileName PreviewFileName
    {
        get;
        set;
    }

    public FilePath PreviewFilePath
    {
        get;
        set;
    }

    public string DownloadUrl
    {
        get;
        set;
    }

    public string PreviewUrl
    {
        get;
        set;
    }

    public string PreviewThumbnailUrl
    {
        get;
        set;
    }

    public bool IsUserAdded
    {
        get;
        set;
    }

    /// <summary>
    /// True as soon as a studio file path has been set; the file itself is not checked on disk.
    /// </summary>
    public Boolean IsDownloaded => StudioFilePath.IsNotNullOrEmpty();

    public RenderingStudioPreviewSource PreviewSource
    {
        get
        {
            // With a preview file such as D:\studios\a.png, the thumbnail is expected in
            // D:\studios, under the name that GetThumbnailFileName builds from "a.png". Without a
            // preview path, the two URL properties are passed on unchanged, even when they are
            // null.
            return PreviewFilePath.IsNotNullOrEmpty()
                ? RenderingStudioPreviewSource.ForFilePath(PreviewFilePath, PreviewFilePath.DirectoryPath.GetFilePath(ThumbnailNameGenerator.GetThumbnailFileName(PreviewFilePath.FileName)))
                : RenderingStudioPreviewSource.ForUrl(this.PreviewUrl, this.PreviewThumbnailUrl);
        }
    }

}
