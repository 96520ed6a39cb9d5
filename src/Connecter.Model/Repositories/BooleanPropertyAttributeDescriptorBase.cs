/*
 * Base for descriptors that map a repository attribute onto one Boolean property. The value text
 * goes through Convert.ToBoolean, so "True" or "False" in any letter case parse, null gives false,
 * and any other text throws FormatException. Unsetting writes false. The transactional overload
 * only calls the plain setter unless a subclass overrides it.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  public abstract class BooleanPropertyAttributeDescriptorBase : IRepositoryAttributeDescriptor
  {
    public abstract int Attribute { get; }

    protected abstract void SetValue(Repository repository, bool value);

    public void SetAttribute(Repository repository, RepositoryAttribute attribute)
    {
      SetValue(repository, System.Convert.ToBoolean(attribute.Value));
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute, ITransaction transaction)
    {
      SetValue(repository, System.Convert.ToBoolean(attribute.Value), transaction);
    }

    public void UnsetAttribute(Repository repository)
    {
      SetValue(repository, false);
    }

    public void UnsetAttribute(Repository repository, ITransaction transaction)
    {
      SetValue(repository, false, transaction);
    }

    protected virtual void SetValue(Repository repository, bool value, ITransaction transaction)
    {
      SetValue(repository, value);
    }
  }
}
