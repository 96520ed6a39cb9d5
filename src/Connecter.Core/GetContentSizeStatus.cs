namespace Connecter
{
    public enum GetContentSizeStatus
    {
        Successful,
        FileNotFound
    }
}
