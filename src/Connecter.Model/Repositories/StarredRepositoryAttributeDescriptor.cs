/*
 * Maps the starred attribute onto Repository.IsStarred. The transactional overload sets the value
 * and then queues a RepositoryIsStarredChanged domain event, which the plain overloads never
 * raise.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  public class StarredRepositoryAttributeDescriptor : BooleanPropertyAttributeDescriptorBase
  {
    public override int Attribute
    {
      get { return RepositoryAttributeKeys.Starred; }
    }

    protected override void SetValue(Repository repository, bool value)
    {
      repository.IsStarred = value;
    }

    protected override void SetValue(Repository repository, bool value, ITransaction transaction)
    {
      SetValue(repository, value);
      transaction.AddDomainEvent(new RepositoryIsStarredChanged(repository));
    }
  }
}
