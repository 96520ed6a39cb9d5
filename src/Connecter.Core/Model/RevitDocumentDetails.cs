/*
 * Describes one Revit document: its file path, project name, document type and session Guid.
 */
using Connecter.IO;
using System;

namespace Connecter.Model
{
  public class RevitDocumentDetails
  {
    public FilePath FilePath { get; private set; }
    public string ProjectName { get; private set; }
    public RevitDocumentType Type { get; private set; }
    public Guid SessionGuid { get; private set; }

    public RevitDocumentDetails(FilePath filePath, string projectName, RevitDocumentType type, Guid sessionGuid)
    {
      FilePath = filePath;
      ProjectName = projectName;
      Type = type;
      SessionGuid = sessionGuid;
    }
  }
}
