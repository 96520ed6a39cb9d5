/*
 * Exposes FrameworkElement's non-public AddLogicalChild as an extension method. The method is
 * found by reflection once, wrapped in a compiled expression lambda that takes the element and
 * child, and cached in a static field, so each call is a plain delegate call rather than a
 * reflection invoke.
 */
namespace sybelio.Presentation.WPF
{
    using System.Linq.Expressions;
    using Expression = System.Linq.Expressions.Expression;
    using System.Reflection;
    using System.Windows;

    internal static class FrameworkElementExtensions
    {
        static readonly System.Action<FrameworkElement, object> AddLogicalChildMethod = CreateAddLogicalChildMethod();

        internal static void AddLogicalChild(this FrameworkElement element, object child)
        {
            AddLogicalChildMethod(element, child);
        }

        private static System.Action<FrameworkElement, object> CreateAddLogicalChildMethod()
        {
            var element = Expression.Parameter(typeof(FrameworkElement), "element");
            var child = Expression.Parameter(typeof(object), "child");

            // If this lookup finds nothing, Expression.Call throws while the static initializer
            // runs, and it surfaces as a TypeInitializationException on first use.
            MethodInfo method = typeof(FrameworkElement).GetMethod("AddLogicalChild", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodCallExpression methodCall = Expression.Call(element, method, child);

            var lambda = Expression.Lambda(methodCall, element, child);

            return (System.Action<FrameworkElement, object>)lambda.Compile();
        }
    }
}
