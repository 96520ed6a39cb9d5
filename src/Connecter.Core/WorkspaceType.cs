namespace Connecter
{
    /// <summary>
    /// Unknown is the default (zero) value.
    /// </summary>
    public enum WorkspaceType : int
    {
        Unknown, Personal, Teamwork, HostedTeamwork
    }
    
    /// <summary>
    /// ValidationError is the default (zero) value.
    /// </summary>
    public enum WorkspaceBackupErrorType : int
    {
        ValidationError, Other
    }
}
