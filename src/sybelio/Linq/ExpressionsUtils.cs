namespace sybelio.Linq
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public static class ExpressionsUtils
    {
        /// <summary>
        /// Builds "x => x.P == a || x.P == b ..." from the property selector, a form query
        /// providers translate where Contains is not supported. No values give a predicate that is
        /// always false, so nothing matches.
        /// </summary>
        public static Expression<Func<TElement, bool>> GetWhereInExpression<TElement, TValue>(
            Expression<Func<TElement, TValue>> propertySelector,
            IEnumerable<TValue> values)
        {
            var parameter = propertySelector.Parameters.Single();
            var equalities = values
                .Distinct()
                .Select(value => (Expression)Expression.Equal(propertySelector.Body, Expression.Constant(value, typeof(TValue))));

            var body = equalities.Aggregate<Expression, Expression>(Expression.Constant(false), (accumulate, equal) => Expression.OrElse(accumulate, equal));

            return Expression.Lambda<Func<TElement, bool>>(body, parameter);
        }

        /// <summary>
        /// The name of the property a "() => obj.Property" expression reads (written from its
        /// callers, which compare it with PropertyChanged names). A boxed value-type property
        /// arrives wrapped in a conversion, which is looked through.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            var body = propertyExpression.Body;
            var unary = body as UnaryExpression;
            if (unary != null && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;

            return ((MemberExpression)body).Member.Name;
        }
    }
}
