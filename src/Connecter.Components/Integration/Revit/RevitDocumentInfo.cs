/*
 * Describes a Revit document by its file path, project name and document type.
 */
using Connecter.Model;
using System;

namespace Connecter.Components.Integration.Revit
{
    public class RevitDocumentInfo
    {
        public string FileFullPath { get; set; }
        public string ProjectName { get; set; }
        public RevitDocumentType Type { get; set; }
    }
}
