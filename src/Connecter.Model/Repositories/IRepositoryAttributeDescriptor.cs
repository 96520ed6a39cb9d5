/*
 * Contract for setting and clearing one repository attribute, identified by the integer Attribute;
 * each operation also has an overload that takes an ITransaction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public interface IRepositoryAttributeDescriptor
    {
        int Attribute
        {
            get;
        }

        void SetAttribute(Repository repository, RepositoryAttribute attribute);

        void SetAttribute(Repository repository, RepositoryAttribute attribute, Model.ITransaction transaction);

        void UnsetAttribute(Repository repository);

        void UnsetAttribute(Repository repository, Model.ITransaction transaction);
    }
}
