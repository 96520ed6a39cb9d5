/*
 * Carries the session GUID and family file paths for one LoadFamilyInProjectAction; only the
 * constructor sets them.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;

namespace Connecter.Components.Integration.Revit
{
    internal class LoadFamilyInProjectActionParams
    {
        public Guid SessionGuid { get; private set; }
        public IEnumerable<FilePath> FamilyFilePaths { get; private set; }

        public LoadFamilyInProjectActionParams(
            IEnumerable<FilePath> familyFilePaths,
            Guid sessionGuid)
        {
            // The sequence reference is stored as given, without copying, and is enumerated later
            // by the action.
            FamilyFilePaths = familyFilePaths;
            SessionGuid = sessionGuid;
        }
    }
}
