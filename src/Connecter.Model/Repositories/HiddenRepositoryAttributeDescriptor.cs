/*
 * Maps the hidden attribute onto Repository.IsHidden. Only the transactional overload queues a
 * RepositoryIsHiddenChanged domain event, after setting the value, so a transactional set and a
 * transactional unset both raise it.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  public class HiddenRepositoryAttributeDescriptor : BooleanPropertyAttributeDescriptorBase
  {
    public override int Attribute
    {
      get { return RepositoryAttributeKeys.Hidden; }
    }

    protected override void SetValue(Repository repository, bool value)
    {
      repository.IsHidden = value;
    }

    protected override void SetValue(Repository repository, bool value, ITransaction transaction)
    {
      SetValue(repository, value);
      transaction.AddDomainEvent(new RepositoryIsHiddenChanged(repository));
    }
  }
}
