/*
 * Subscribes an action to changes along a chain of properties written as lambda expressions, such
 * as () => this.Order.Customer.Name. The expression trees are walked to extract the property names
 * from root to leaf, which become a linked list of PropertyObserverNode instances that all hold
 * the same action. The first node is then subscribed on the root object, which must implement
 * INotifyPropertyChanged. The overloads with several parts continue the chain through lambdas over
 * the previous part's result type, so each part is type-checked against the one before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using QUAVABEX.Collections;
using JetBrains.Annotations;

namespace QUAVABEX.DataModel
{
    /// <summary>
    ///     Based upon https://stackoverflow.com/a/1316501 and https://stackoverflow.com/a/17881358
    /// </summary>
    public static class PropertyObserverTools
    {
        // NOTE: Currently expecting INotifyPropertyChanged to be implemented.

        #region Private Methods

        private static void SubscribeListeners(Action action, [NotNull] Expression propertyExpression) =>
            SubscribeListeners(action, new[] { propertyExpression });

        /// <summary>
        /// Walks each part from its outermost member access inward and pushes each name onto a
        /// stack, so popping yields names from root to leaf. Parts are visited last to first, so
        /// after the loop the stack top is the first part's root-most name and expression is that
        /// part's root. Example: parts () =&gt; this.A and a =&gt; a.B push B, then A; popping
        /// gives A then B, and this becomes the root object.
        /// </summary>
        private static void SubscribeListeners(Action action,
            [NotNull] IEnumerable<Expression> parts)
        {
            // Names go in leaf first, and later parts are pushed before earlier ones, so the
            // root-most name ends on top.
            var propertyNames = new Stack<string>();
            // After the loop this holds the root of the part visited last, which is the first
            // part.
            Expression expression = null;

            // Reverse makes the first part the last one processed, so its root is what remains in
            // expression.
            foreach (var (part, first) in parts.WithIsFirst().Reverse())
            {
                expression = part;
                // Peels member accesses and Convert nodes until some other node is reached,
                // pushing each member name on the way.
                while (true)
                {
                    if (expression is MemberExpression me)
                    {
                        expression = me.Expression;
                        propertyNames.Push(me.Member.Name);
                    }
                    else if (expression is UnaryExpression ue && ue.NodeType == ExpressionType.Convert)
                    {
                        // Convert nodes, such as boxing a value type or casting to an interface,
                        // are stepped through without pushing a name.
                        expression = ue.Operand;
                    }
                    else
                    {
                        break;
                    }
                }

                // Every later part must start at its lambda parameter, which stands for the value
                // produced by the previous part.
                if (!first && !(expression is ParameterExpression))
                {
                    throw new
                        NotSupportedException(
                            "Operation not supported for the given expression type. Only a ParameterExpression is supported as root of the further expressions.");
                }
            }

            // The first part's root must be a constant, such as the captured this, because that
            // object is where the subscription starts.
            if (!(expression is ConstantExpression constantExpression))
            {
                throw new
                    NotSupportedException(
                        "Operation not supported for the given expression type. Only MemberExpression, Convert (UnaryExpression), and ConstantExpression are currently supported.");
            }

            // Pop takes the root-most name; an expression with no member access leaves the stack
            // empty, and Pop then throws InvalidOperationException.
            var firstPropertyObserverNode = new PropertyObserverNode(propertyNames.Pop(), action);
            var lastPropertyObserverNode = firstPropertyObserverNode;

            // Enumerating a Stack yields items from top to bottom without removing them, so the
            // remaining names are linked in root-to-leaf order.
            foreach (var propertyName in propertyNames)
            {
                var propertyObserverNode = new PropertyObserverNode(propertyName, action);
                lastPropertyObserverNode.Next = propertyObserverNode;
                lastPropertyObserverNode = propertyObserverNode;
            }

            // The constant itself must raise change events, because the first node listens on it
            // for its property.
            if (!(constantExpression.Value is INotifyPropertyChanged rootProperty))
            {
                throw new InvalidOperationException("Trying to subscribe PropertyChanged listener in object that owns '" +
                                                    firstPropertyObserverNode.PropertyName +
                                                    "' property, but the object does not implements INotifyPropertyChanged.");
            }

            // Only the first node is subscribed here; the others are reachable only through the
            // Next links set above.
            firstPropertyObserverNode.SubscribeListenerFor(rootProperty);
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        ///     Subscribes the specified action to listen for property changes on the property represented by the expression.
        /// </summary>
        /// <param name="action">The action to invoke when a property changes.</param>
        /// <param name="propertyExpression">
        ///     The expression to extract the property from. The expression must press to:
        ///     - ConstantExpression
        ///     - MemberExpression
        ///     - [UnaryExpression with NodeType == Convert] --> UnaryExpression
        /// </param>
        /// <typeparam name="T"></typeparam>
        /// <exception cref="NotSupportedException">If the provided expression is not supported.</exception>
        /// <exception cref="InvalidOperationException">If the leftmost property does not implement INotifyPropertyChanged.</exception>
        public static void Observes<T>(Action action, Expression<Func<T>> propertyExpression) =>
            SubscribeListeners(action, propertyExpression.Body);

        /// <inheritdoc cref="Observes{T}(System.Action, System.Linq.Expressions.Expression{System.Func{T}})" />
        public static void Observes<T1, T2>(Action action,
            Expression<Func<T1>> part1,
            Expression<Func<T1, T2>> part2) =>
            SubscribeListeners(action,
                new Expression[] { part1.Body, part2.Body });

        /// <inheritdoc cref="Observes{T1, T2}" />
        public static void Observes<T1, T2, T3>(Action action,
            Expression<Func<T1>> part1,
            Expression<Func<T1, T2>> part2,
            Expression<Func<T2, T3>> part3) =>
            SubscribeListeners(action, new Expression[] { part1.Body, part2.Body, part3.Body });

        /// <inheritdoc cref="Observes{T1, T2}" />
        public static void Observes<T1, T2, T3, T4>(Action action,
            Expression<Func<T1>> part1,
            Expression<Func<T1, T2>> part2,
            Expression<Func<T2, T3>> part3,
            Expression<Func<T3, T4>> part4) =>
            SubscribeListeners(action, new Expression[] { part1.Body, part2.Body, part3.Body, part4.Body });

        /// <inheritdoc cref="Observes{T1, T2}" />
        public static void Observes<T1, T2, T3, T4, T5>(Action action,
            Expression<Func<T1>> part1,
            Expression<Func<T1, T2>> part2,
            Expression<Func<T2, T3>> part3,
            Expression<Func<T3, T4>> part4,
            Expression<Func<T4, T5>> part5) =>
            SubscribeListeners(action,
                new Expression[] { part1.Body, part2.Body, part3.Body, part4.Body, part5.Body });

        /// <inheritdoc cref="Observes{T1, T2}" />
        public static void Observes<T1, T2, T3, T4, T5, T6>(Action action,
            Expression<Func<T1>> part1,
            Expression<Func<T1, T2>> part2,
            Expression<Func<T2, T3>> part3,
            Expression<Func<T3, T4>> part4,
            Expression<Func<T4, T5>> part5,
            Expression<Func<T5, T6>> part6) =>
            SubscribeListeners(action,
                new Expression[] { part1.Body, part2.Body, part3.Body, part4.Body, part5.Body, part6.Body });

        #endregion Public Methods
    }
}
