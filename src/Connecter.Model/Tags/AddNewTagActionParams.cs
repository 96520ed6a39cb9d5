/*
 * Carries the Guid, name and parent tag for AddNewTagAction; they are set only by the constructor,
 * and a null parent means a root-level tag.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class AddNewTagActionParams
    {
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
        public Tag ParentTag { get; private set; }

        public AddNewTagActionParams(Guid guid, string name, Tag parentTag)
        {
            Guid = guid;
            Name = name;
            ParentTag = parentTag;
        }
    }
}
