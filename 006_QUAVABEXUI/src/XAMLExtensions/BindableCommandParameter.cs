/*
 * Attached properties that copy a bound value into an element's CommandParameter and then make the
 * element's Command re-query CanExecute. The element is reached through dynamic binding, so any
 * element with Command and CommandParameter members works, and binding failures are logged instead
 * of thrown. Observes reacts only when the bound value itself is replaced. ObservesProperties also
 * subscribes through PropertyChangedEventManager to PropertyChanged on the new value, so any
 * property change raises CanExecuteChanged again. Each element's handler is kept in a
 * ConditionalWeakTable, which keeps it alive while the element lives and lets the old subscription
 * be removed when the value changes.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Prism.Commands;

namespace QUAVABEX.UI.XAMLExtensions
{
    // https://stackoverflow.com/questions/27011670/binding-prism-delegatecommand-raise-can-execute-changed-to-a-datacontext-proper  replies.
    // Not required, this is just a bit nicer than the other methods listed.
    public static class BindableCommandParameter
    {
        /// <summary>
        /// BindsTwoWayByDefault is false because the value only flows into the element's
        /// CommandParameter.
        /// </summary>
        public static readonly DependencyProperty ObservesProperty = DependencyProperty.RegisterAttached(
            "Observes", typeof(object), typeof(BindableCommandParameter), new FrameworkPropertyMetadata(ObservesChanged)
            {
                BindsTwoWayByDefault = false
            });
        /// <summary>
        /// The logger is created on first use; passing false to Lazy turns off its thread-safety
        /// locking.
        /// </summary>
        private static readonly Lazy<ILogger> LoggerLazy = new Lazy<ILogger>(()=>BDSUILog.LoggerFactory.CreateLogger(nameof(BindableCommandParameter)), false);

        public static void SetObserves(DependencyObject obj, Object value)
        {
            obj.SetValue(ObservesProperty, value);
        }

        public static object GetObserves(DependencyObject obj)
        {
            return obj.GetValue(ObservesProperty);
        }


        /// <summary>
        /// Behaves like Observes, but changes reach ParameterChanged with property listening turned
        /// on.
        /// </summary>
        public static readonly DependencyProperty ObservesPropertiesProperty = DependencyProperty.RegisterAttached(
            "ObservesProperties", typeof(object), typeof(BindableCommandParameter), new FrameworkPropertyMetadata(ObservesPropertiesChanged)
            {
                BindsTwoWayByDefault = false
            });

        public static void SetObservesProperties(DependencyObject obj, Object value)
        {
            obj.SetValue(ObservesPropertiesProperty, value);
        }

        public static object GetObservesProperties(DependencyObject obj)
        {
            return obj.GetValue(ObservesPropertiesProperty);
        }
        private static  void ObservesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterChanged(d, e, false);
        }

        private static void ObservesPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterChanged(d, e, true);
        }

        /// <summary>
        /// Order matters: the command is read before the parameter is assigned, the old
        /// subscription is removed before a new one is added, and CanExecuteChanged is raised only
        /// once CommandParameter holds the new value, so CanExecute sees it.
        /// </summary>
        private static void ParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, bool listenForPropertyChanges)
        {
            using(Logger.BeginScope(nameof(ParameterChanged)))
            {
                try
                {
                    Logger.LogTrace("Started.");
                    // If d lacks Command or CommandParameter, late binding throws
                    // RuntimeBinderException; the outer catch logs it and skips the remaining
                    // steps.
                    dynamic dynamicCommandElement = d;
                    ICommand command = dynamicCommandElement.Command;
                    if (listenForPropertyChanges)
                    {
                        // unsubscribe previous one
                        INotifyPropertyChanged oldNotifyPropertyChanged = e.OldValue as INotifyPropertyChanged;
                        // Removal needs both an INotifyPropertyChanged old value and a stored
                        // handler; with Observes alone, no handler is ever stored.
                        if (oldNotifyPropertyChanged != null && PropertyChangedCallbacks.TryGetValue(d, out PropertyChangedEventHandler oldHandler))
                        {
                            // string.Empty selects all property names, matching the subscription
                            // made below.
                            PropertyChangedEventManager.RemoveHandler(oldNotifyPropertyChanged, new EventHandler<PropertyChangedEventArgs>(oldHandler), string.Empty);
                            PropertyChangedCallbacks.Remove(d);
                        }

                        // subscribe new one
                        if (e.NewValue is INotifyPropertyChanged newNotifyPropertyChanged)
                        {
                            // Note: Needs to be stored in static member to ensure its weak reference to be live.
                            void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs args)
                            {
                                try
                                {
                                    // The command is read again on every notification, so a
                                    // Command swapped in after subscribing is still notified.
                                    ICommand currentCommand = dynamicCommandElement.Command;
                                    RaiseCanExecuteChanged(currentCommand);
                                }
                                catch(RuntimeBinderException ex)
                                {
                                    Logger.LogError(ex, "Command or CommandParameter could not be accessed via dynamic object.");
                                }
                            }

                            PropertyChangedEventHandler handler = NotifyPropertyChanged_PropertyChanged;
                            // The handler is stored under d so the next value change can find and
                            // remove it, and the table keeps it reachable for as long as d is.
                            PropertyChangedCallbacks.Add(d, handler);
                            PropertyChangedEventManager.AddHandler(newNotifyPropertyChanged, new EventHandler<PropertyChangedEventArgs>(handler), string.Empty);
                        }
                    }

                    // A null new value clears CommandParameter the same way.
                    dynamicCommandElement.CommandParameter = e.NewValue;
                    RaiseCanExecuteChanged(command);
                    Logger.LogTrace("Finished.");
                }
                catch(RuntimeBinderException ex)
                {
                    Logger.LogError(ex, "Command or CommandParameter could not be accessed via dynamic object.");
                }
            }
        }

        private static readonly ConditionalWeakTable<DependencyObject, PropertyChangedEventHandler> PropertyChangedCallbacks = new ConditionalWeakTable<DependencyObject, PropertyChangedEventHandler>();

        /// <summary>
        /// Prism's DelegateCommandBase has a public raise method. For any other command, a
        /// non-public instance field named CanExecuteChanged is read by reflection and its delegate
        /// invoked. If there is no such field, or it has no subscribers, nothing happens.
        /// </summary>
        private static void RaiseCanExecuteChanged([CanBeNull] ICommand cmd)
        {
            switch (cmd)
            {
                case DelegateCommandBase delegateCommand:
                    delegateCommand.RaiseCanExecuteChanged();
                    break;
                case null:
                    break;
                default:
                    ((EventHandler)cmd.GetType().GetField("CanExecuteChanged", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(cmd))?.Invoke(cmd, EventArgs.Empty);
                    break;
            }
        }
        private static ILogger Logger => LoggerLazy.Value;
    }
}
