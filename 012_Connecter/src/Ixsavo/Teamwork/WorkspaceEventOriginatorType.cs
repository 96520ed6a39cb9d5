namespace Ixsavo.Teamwork
{
    public enum WorkspaceEventOriginatorType
    {
        User,
        Application
    }
}
