/*
 * Asynchronously presents the creation of a custom property definition, or the updating of an
 * existing one.
 */
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public interface IAddCustomPropertyDefinitionPresenterService
    {
        Task ShowAsync();
        Task ShowForUpdateAsync(ICustomPropertyDefinition definition);
    }
}
