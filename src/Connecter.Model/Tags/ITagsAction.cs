/*
 * Single-method contract for a tags action that runs asynchronously and returns no result.
 */
namespace Connecter.Model.Tags
{
    using System.Threading.Tasks;

    internal interface ITagsAction
    {
		Task ExecuteAsync();
    }
}
