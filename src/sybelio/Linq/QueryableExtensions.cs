/*
 * Adds WhereIn to IQueryable: both overloads pass the property selector and values to
 * ExpressionsUtils.GetWhereInExpression and apply the returned predicate through Where, keeping
 * the filter in the query expression.
 */
namespace sybelio.Linq
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Differed execution does not support Contains, this is why we need to create these extensions
    /// </summary>
    public static class QueryableExtensions
    {
        public static IQueryable<TElement> WhereIn<TElement, TValue>(
            this IQueryable<TElement> source,
            Expression<Func<TElement, TValue>> propertySelector,
            params TValue[] values)
        {
            return source.Where(ExpressionsUtils.GetWhereInExpression(propertySelector, values));
        }

        /// <summary>
        /// Same as the params overload, but takes values already held in an enumerable.
        /// </summary>
        public static IQueryable<TElement> WhereIn<TElement, TValue>(
           this IQueryable<TElement> source,
           Expression<Func<TElement, TValue>> propertySelector,
           IEnumerable<TValue> values)
        {
            return source.Where(ExpressionsUtils.GetWhereInExpression(propertySelector, values));
        }
    }
}
