/*
 * Generic counterpart of the tags action, whose ExecuteAsync task yields a TResult.
 */
namespace Connecter.Model.Tags
{
    using System.Threading.Tasks;

    public interface ITagsAction<TResult>
    {
        Task<TResult> ExecuteAsync();
    }
}
