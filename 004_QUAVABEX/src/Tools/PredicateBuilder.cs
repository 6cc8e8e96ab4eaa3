/*
 * Builds LINQ expression-tree predicates step by step, for example starting from True and chaining
 * And, or starting from False and chaining Or. And and Or keep the first expression's parameters
 * and apply the second lambda to them through an Invoke node, joined with the short-circuiting
 * AndAlso or OrElse. The result stays an expression tree. Not negates the body of a two-parameter
 * predicate.
 */
using System.Linq;
using System.Linq.Expressions;

namespace QUAVABEX.Tools
{
    public static class PredicateBuilder
    {
        /// <summary>
        /// True is the neutral start for And chains and False for Or chains, so
        /// True&lt;T&gt;().And(p) behaves like p.
        /// </summary>
        public static Expression<System.Func<T, bool>> True<T>()
        {
            return f => true;
        }
        public static Expression<System.Func<T, bool>> False<T>()
        {
            return f => false;
        }

        public static Expression<System.Func<T, bool>> Or<T>(
            this Expression<System.Func<T, bool>> expr1,
            Expression<System.Func<T, bool>> expr2)
        {
            // Invoke feeds expr1's parameters into expr2, so both sides test the same argument
            // even though expr2 declares its own parameter objects.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

            return Expression.Lambda<System.Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<System.Func<T, bool>> And<T>(
            this Expression<System.Func<T, bool>> expr1,
            Expression<System.Func<T, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

            return Expression.Lambda<System.Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }




        public static Expression<System.Func<T, S, bool>> True<T, S>()
        {
            return (_, __) => true;
        }
        public static Expression<System.Func<T, S, bool>> False<T, S>()
        {
            return (_, __) => false;
        }

        public static Expression<System.Func<T, S, bool>> Or<T, S>(
            this Expression<System.Func<T, S, bool>> expr1,
            Expression<System.Func<T, S, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

            return Expression.Lambda<System.Func<T, S, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<System.Func<T, S, bool>> And<T, S>(
            this Expression<System.Func<T, S, bool>> expr1,
            Expression<System.Func<T, S, bool>> expr2)
        {
            // The same as the one-parameter version, but both parameters are passed on in order,
            // so expr2's first and second arguments line up with expr1's.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

            return Expression.Lambda<System.Func<T, S, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<System.Func<T, S, bool>> Not<T, S>(
            this Expression<System.Func<T, S, bool>> expr1)
        {
            return Expression.Lambda<System.Func<T, S, bool>>
                  (Expression.Not(expr1.Body), expr1.Parameters);
        }
    }
}
