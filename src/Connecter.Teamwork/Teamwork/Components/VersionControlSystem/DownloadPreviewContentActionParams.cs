/*
 * Immutable bundle of inputs for DownloadPreviewContentAction: which item and stored file to
 * fetch, the extension to save it with, its storage location, the local directory that receives
 * it, and the token that can cancel the download.
 */
using System;
using System.Threading;
using Connecter.Cryptography;
using Connecter.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class DownloadPreviewContentActionParams
  {
    public DownloadPreviewContentActionParams(Guid itemId, SHA256Hash filehash, FileExtension fileFormat, string downloadLocation, FilePath downloadDirectoryPath,
      CancellationToken cancellationToken)
    {
      ItemID = itemId;
      FileHash = filehash;
      FileFormat = fileFormat;
      FileLocation = downloadLocation;
      DownloadDirectoryPath = downloadDirectoryPath;
      CancellationToken = cancellationToken;
    }

    public SHA256Hash FileHash { get; }
    public FileExtension FileFormat { get; }
    public string FileLocation { get; }
    public FilePath DownloadDirectoryPath { get; }
    public Guid ItemID { get; }
    public CancellationToken CancellationToken { get; }
  }
}
