/*
 * Builds a LINQ predicate matching entities whose ID equals any value in a list, for use with
 * query providers that take expression trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Connecter.DataAccess
{
        public static class ExpressionUtils
        {
                public static Expression<Func<TEntity, bool>> GetWhereInIDsExpression<TEntity>(IEnumerable<long> ids)
                {
                        var                    parameterExp      = Expression.Parameter(typeof(TEntity), "entity");
                        var                    idProperty        = Expression.Property(parameterExp, "ID");
                        // For ids {3, 7} this yields entity.ID == 3 and entity.ID == 7. TEntity
                        // must expose an ID property of type long, or Expression.Property or
                        // Expression.Equal throws.
                        IEnumerable<Expression> comparisonTerms = ids.Select(value => Expression.Equal(idProperty, Expression.Constant(value, typeof(long))));
                        // The terms are chained with Or into (entity.ID == 3) | (entity.ID == 7).
                        // An empty ids sequence makes Aggregate throw an
                        // InvalidOperationException.
                        Expression             body            = comparisonTerms.Aggregate((accumulate, equal) => Expression.Or(accumulate, equal));
                        return Expression.Lambda<Func<TEntity, bool>>(body, parameterExp);
                }
        }
}
