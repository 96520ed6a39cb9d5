using System.Collections.Generic;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Pagination
{
    /// <summary>
    /// Provides reading items from a page and go to the next page.
    /// </summary>
    /// <typeparam name="TResult"> The type of the results.</typeparam>
    public interface IPageReader<TResult>
    {
        /// <summary>
        /// Gets the index of the last read result.
        /// </summary>
        int Cursor { get; }

        /// <summary>
        /// Gets the index of the current page.
        /// </summary>
        int PageIndex { get; }

        /// <summary>
        /// Gets or sets the number of results per page.
        /// </summary>
        int ItemsPerPage { get; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        ParameterCollection Parameters { get; }

        /// <summary>
        /// Gets the results.
        /// </summary>
        List<TResult> Results { get; }

        /// <summary>
        /// Reads the next resut.
        /// </summary>
        /// <returns></returns>
        bool Read();
    }
}
