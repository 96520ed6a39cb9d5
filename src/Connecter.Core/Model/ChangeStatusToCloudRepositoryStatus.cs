/*
 * Result of changing a status to cloud repository, with Successful as zero.
 */
namespace Connecter.Model
{
    public enum ChangeStatusToCloudRepositoryStatus
    {
        Successful,
        CloudRepositoryAlreadyExists
    }
}
