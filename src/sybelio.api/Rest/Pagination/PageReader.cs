/*
 * Reads a result set of at most maxResults items page by page through a caller-supplied fetch
 * function. Before each fetch it writes the limit and cursor query parameters into one shared
 * parameter collection. Each Read call fetches one page into Results and advances Cursor, and
 * callers loop on Read until it returns false.
 */
namespace sybelio.api.Rest.Pagination {
    using System;
    using System.Collections.Generic;

    using Utility;

    public class PageReader<TResult> : IPageReader<TResult> {
        public int Cursor { get; private set; }
        public int PageIndex { get; private set; }
        public int ItemsPerPage { get; private set; }

        public ParameterCollection Parameters { get; private set; }

        public List<TResult> Results { get; private set; }

        public PageReader(Func<ParameterCollection, List<TResult>> getResults, int cursor, int itemsPerPage, int maxResults)
            : this(getResults, cursor, null, itemsPerPage, maxResults) { }

        public PageReader(Func<ParameterCollection, List<TResult>> getResults, int cursor, ParameterCollection parameters, int itemsPerPage, int maxResults) {
            m_getResults = getResults;

            PageIndex = 0;

            m_currentIteration = 0;
            // Example: maxResults 25 with 10 per page gives lastElementsCount 5 and lastIter 2, so
            // pages of 10, 10 and 5; maxResults 30 gives remainder 0, so lastIter becomes 2 with a
            // full last page of 10; maxResults 0 gives lastIter -1, so the first Read returns
            // false.
            m_lastElementsCount = maxResults % itemsPerPage;
            m_lastIter = maxResults / itemsPerPage;
            if (m_lastElementsCount == 0) {
                m_lastIter--;
                m_lastElementsCount = itemsPerPage;
            }

            Cursor = cursor;
            ItemsPerPage = itemsPerPage;
            if (parameters == null)
                Parameters = new ParameterCollection();
            else
                Parameters = parameters;

            // When the caller passes a collection, these keys are added to that same object, and
            // their empty values are overwritten before every fetch.
            Parameters.Add(ParamUtils.Parameters.LIMIT, string.Empty);
            Parameters.Add(ParamUtils.Parameters.CURSOR, string.Empty);
        }

        /// <summary>
        /// The page size and the current Cursor go into the shared Parameters, and that same
        /// collection is handed to the fetch function.
        /// </summary>
        List<TResult> getResultsInternal(int startIndex, int count) {
            Parameters[ParamUtils.Parameters.LIMIT] = count.ToString();
            Parameters[ParamUtils.Parameters.CURSOR] = Cursor.ToString();

            return m_getResults(Parameters);
        }

        public bool Read() {
            if (m_currentIteration < m_lastIter)
                Results = getResultsInternal(Cursor, ItemsPerPage);

            else if (m_currentIteration == m_lastIter)
                Results = getResultsInternal(Cursor, m_lastElementsCount);

            else if (m_currentIteration > m_lastIter)
                return false;

            m_currentIteration++;
            PageIndex++;
            // Cursor moves by the items actually returned, but the page count is fixed up front,
            // so a short page does not end reading early.
            Cursor += Results.Count;

            return true;
        }

        readonly Func<ParameterCollection, List<TResult>> m_getResults;

        int m_lastIter;
        int m_lastElementsCount;
        int m_currentIteration;
    }
}
