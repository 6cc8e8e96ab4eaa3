/*
 * An EventSetter whose handler calls a named instance method on an element found relative to the
 * event sender. Setting Event also installs the handler: a delegate of the event's handler type
 * bound to ExecuteUntyped, so Target and MethodName are read only when the event fires. Setting
 * Handler afterwards replaces that delegate.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using JetBrains.Annotations;

namespace QUAVABEX.UI.XAMLExtensions
{
    [UsedImplicitly]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class EventSetterRelativeTarget : EventSetter
    {
        private const BindingFlags allInstanceMethods = BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        [NotNull]
        public RelativeSource Target { get; set; }
        [NotNull]
        public string MethodName { get; set; }
        public new RoutedEvent Event
        {
            get
            {
                return base.Event;
            }

            set
            {
                base.Event = value;
                // CreateDelegate accepts ExecuteUntyped for any handler type whose arguments
                // derive from RoutedEventArgs.
                MethodInfo this_execUntyped = GetType().GetMethod(nameof(ExecuteUntyped));
                base.Handler = Delegate.CreateDelegate(value.HandlerType, this, this_execUntyped);
            }
        }

        [TypeConverter(typeof(EventSetterHandlerConverter))]
        public new Delegate Handler
        {
            get
            {
                return base.Handler;
            }

            set
            {
                base.Handler = value;
            }
        }



        public void ExecuteButton(object sender, MouseButtonEventArgs e)
        {
        }
        public void Execute(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Self targets the sender itself. FindAncestor starts at the sender's parent and, for each
        /// level, steps past the previous match and climbs to the next element assignable to
        /// AncestorType. With AncestorLevel 2 and a Grid type, the target is the second Grid above
        /// the sender. Any other mode returns without calling anything.
        /// </summary>
        public void ExecuteUntyped(object sender, RoutedEventArgs e)
        {
            if(!(sender is DependencyObject obj))
                return;
            var target = obj;
            if(Target.Mode == RelativeSourceMode.Self)
                ; // no op. target is already correct
            else if(Target.Mode == RelativeSourceMode.FindAncestor)
            {
                target = target.GetParentPreferVisual();
                for(int i = 0; i < Target.AncestorLevel; ++i)
                {
                    if(i > 0)
                        target = target?.GetParentPreferVisual();
                    while(target != null && !Target.AncestorType.IsAssignableFrom(target.GetType()))
                        target = target.GetParentPreferVisual();
                }
            }
            else
                return;
            // The sender and the event args are passed as the method's two arguments. If no
            // ancestor matched, target is null and nothing is invoked.
            target?.GetType().GetMethod(this.MethodName, allInstanceMethods).Invoke(target, new object[] { sender, e });
        }
    }
}
