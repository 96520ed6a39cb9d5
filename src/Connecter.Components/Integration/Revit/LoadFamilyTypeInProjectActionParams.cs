/*
 * Carries the session GUID, the family file path and the type names to load from it for one
 * LoadFamilyTypeInProjectAction; only the constructor sets them.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;

namespace Connecter.Components.Integration.Revit
{
    internal class LoadFamilyTypeInProjectActionParams
    {
        public Guid SessionGuid { get; private set; }

        public IEnumerable<string> FamilyTypeNames { get; private set; }

        public FilePath FamilyFilePath { get; private set; }

        public LoadFamilyTypeInProjectActionParams(
            FilePath familyFilePath,
            IEnumerable<string> familyNames,
            Guid sessionGuid)
        {
            FamilyFilePath = familyFilePath;
            // The familyNames argument becomes FamilyTypeNames and is stored as given, without
            // copying or null checks, so later changes show up when the action enumerates it.
            FamilyTypeNames = familyNames;
            SessionGuid = sessionGuid;
        }
    }
}
