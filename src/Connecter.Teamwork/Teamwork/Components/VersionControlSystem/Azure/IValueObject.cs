namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    /// <summary>
    /// Written from its one user (BlockListEntry; no part holds it): marks a type whose instances
    /// are told apart by their values, not by identity. It has no members.
    /// </summary>
    interface IValueObject
    {
    }
}
