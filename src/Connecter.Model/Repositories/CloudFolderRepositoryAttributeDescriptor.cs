/*
 * Maps the cloud-folder attribute onto Repository.IsCloudFolder; the transactional path keeps the
 * base behavior and adds no domain event.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  public class CloudFolderRepositoryAttributeDescriptor : BooleanPropertyAttributeDescriptorBase
  {
    public override int Attribute
    {
      get { return RepositoryAttributeKeys.CloudFolder; }
    }

    protected override void SetValue(Repository repository, bool value)
    {
      repository.IsCloudFolder = value;
    }
  }
}
