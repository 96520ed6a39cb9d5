/*
 * Declares exclusive or concurrent transactions and whether to commit.
 */
namespace Connecter.Model
{
    public enum TransationType
    {
        Exclusive = 0,
        Concurrent = 1
    }

    public enum TransactionOptions
    {
        None = 0,
        Commit = 1
    }
}
