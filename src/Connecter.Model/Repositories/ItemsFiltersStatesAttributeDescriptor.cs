/*
 * Maps the items-filters-states attribute onto the repository: setting deserializes the stored
 * text with ItemsFilterStatesSerializer and replaces the repository's states, and unsetting clears
 * them. The transactional overloads ignore the transaction and behave exactly like the plain ones.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  public class ItemsFiltersStatesAttributeDescriptor : IRepositoryAttributeDescriptor
  {
    public int Attribute
    {
      get { return RepositoryAttributeKeys.ItemsFiltersStates; }
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute)
    {
      var states = ItemsFilterStatesSerializer.Deserialize(attribute.Value);
      repository.SetItemsFiltersStates(states);
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute, ITransaction transaction)
    {
      SetAttribute(repository, attribute);
    }

    public void UnsetAttribute(Repository repository)
    {
      repository.ClearItemsFiltersStates();
    }

    public void UnsetAttribute(Repository repository, ITransaction transaction)
    {
      UnsetAttribute(repository);
    }
  }
}
