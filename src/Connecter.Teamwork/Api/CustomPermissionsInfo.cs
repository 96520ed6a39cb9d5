using System;

namespace Connecter.Teamwork.HostedWorkspace
{
    /// <summary>
    /// One custom permission granted to the user in a workspace, named by its guid. Two infos with
    /// the same guid are equal, so lists from the service and from the startup data compare by
    /// content.
    /// </summary>
    internal class CustomPermissionsInfo : IEquatable<CustomPermissionsInfo>
    {
        public string Guid { get; set; }

        public bool Equals(CustomPermissionsInfo other)
        {
            return other != null && string.Equals(Guid, other.Guid, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CustomPermissionsInfo);
        }

        public override int GetHashCode()
        {
            return Guid == null ? 0 : Guid.ToLowerInvariant().GetHashCode();
        }
    }
}
