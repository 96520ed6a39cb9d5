/*
 * Single async execute method, in plain and result-returning forms.
 */
using sybelio;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IExecutableAction
    {
        Task ExecuteAsync();
    }

    public interface IExecutableAction<TResult>
    {
        Task<TResult> ExecuteAsync();
    }
}
