/*
 * Extension helpers that walk WPF element trees up and down. Upward walks either follow
 * VisualTreeHelper parents until an instance of the requested type turns up, or climb the logical
 * tree. GetParentPreferVisual combines the two: it uses the visual parent when there is one and
 * otherwise falls back to the logical parent. Downward walks visit VisualTreeHelper children
 * depth-first in index order, either lazily through iterators in preorder or postorder, or
 * stopping at the first match. FocusBestDescendant picks its focus target from the postorder
 * enumeration, and ApplyToAllVisualChildren lets a callback prune the walk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Media3D;

namespace QUAVABEX.UI
{
  public static class UITreeExtensions
  {
      [DebuggerStepThrough]
      public static DependencyObject GetParentPreferVisual(this DependencyObject item)
      {
          if (item == null)
          {
              return null;
          }

          // Only a FrameworkElement or another Visual is passed to VisualTreeHelper. A
          // FrameworkContentElement or a Visual3D gets null here and so always goes to the logical
          // lookup below.
          DependencyObject visualParent = (item as FrameworkElement) == null ? ((item as FrameworkContentElement) == null ? (((item as Visual) == null) ? null : VisualTreeHelper.GetParent(item)) : null) : VisualTreeHelper.GetParent(item);
          if (visualParent != null)
          {
              return visualParent;
          }
          // Reached for content elements and for visual roots, so a FrameworkContentElement
          // resolves to its logical Parent.
          return GetParentLogical(item);
      }
      [DebuggerStepThrough]
      public static DependencyObject GetParentLogical(this DependencyObject item)
      {
          if (item == null)
          {
              return null;
          }

          // The ContentElement branch only sees content elements that are not
          // FrameworkContentElement. Anything else, Visual3D included, has no logical parent here.
          if (item is FrameworkElement fe)
              return fe.Parent;
          else if (item is FrameworkContentElement fce)
              return fce.Parent;
          else if (item is ContentElement ce)
              return ContentOperations.GetParent(ce);
          else
              return null;
      }
      [Obsolete("Use FindVisualChildrenPreorder!")]
      public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject sender) where T : class
      {
          return FindVisualChildrenPreorder<T>(sender);
      }
      /// <summary>
      /// Each matching child is yielded before its own descendants, and children that don't match
      /// are still searched. For a root with child A (holding A1) and child B, all matching, the
      /// sequence is A, A1, B. The sender itself is never yielded and, unlike FindVisualChild, is
      /// not checked for null.
      /// </summary>
      [DebuggerStepThrough]
      public static IEnumerable<T> FindVisualChildrenPreorder<T>(this DependencyObject sender) where T : class
      {
          int childrenCount = VisualTreeHelper.GetChildrenCount(sender);
          for (int i = 0; i < childrenCount; i++)
          {
              DependencyObject elem = VisualTreeHelper.GetChild(sender, i);

              if (elem is T)
                  yield return elem as T; // PREORDER PROCESSING
              foreach (T elemChild in elem.FindVisualChildrenPreorder<T>())
              {
                  yield return elemChild;
              }
          }
      }
      /// <summary>
      /// The same walk, but descendants come before their parent, so the tree above gives A1, A, B.
      /// </summary>
      [DebuggerStepThrough]
      public static IEnumerable<T> FindVisualChildrenPostorder<T>(this DependencyObject sender) where T : class
      {
          int childrenCount = VisualTreeHelper.GetChildrenCount(sender);
          for (int i = 0; i < childrenCount; i++)
          {
              DependencyObject elem = VisualTreeHelper.GetChild(sender, i);

              foreach (T elemChild in elem.FindVisualChildrenPostorder<T>())
              {
                  yield return elemChild;
              }
              if (elem is T)
                  yield return elem as T; // POSTORDER PROCESSING
          }
      }
      /// <summary>
      /// Returns the element FindVisualChildrenPreorder would yield first, without building nested
      /// iterators. A null sender or no match gives null.
      /// </summary>
      [DebuggerStepThrough]
      public static T FindVisualChild<T>(this DependencyObject sender) where T : class
      {
          if (sender == null)
          {
              return null;
          }

          int num = VisualTreeHelper.GetChildrenCount(sender);
          for (int i = 0; i < num; i++)
          {
              var child = VisualTreeHelper.GetChild(sender, i);
              if (child is T)
                  return child as T;

              var result = FindVisualChild<T>(child);
              if (result != null)
                  return result;
          }
          return null;
      }
      [DebuggerStepThrough]
      public static T FindVisualChildEx<T>(this DependencyObject sender) where T : class
      {
          return sender.FindVisualChild<T>();
      }
      /// <summary>
      /// Only strict ancestors are tested, never sender itself. The recursion ends with null once
      /// VisualTreeHelper.GetParent reaches the root.
      /// </summary>
      [DebuggerStepThrough]
      public static T FindVisualParentEx<T>(this DependencyObject sender) where T : class
      {
          if (sender == null)
          {
              return null;
          }

          var parent = VisualTreeHelper.GetParent(sender);
          if (parent is T)
              return parent as T;

          if (parent != null)
              return FindVisualParentEx<T>(parent);
          return null;
      }
      [DebuggerStepThrough]
      public static void FindLogicalParent<T>(FrameworkElement start)
      {
          var parent = start;
          while (parent != null)
          {
              if (parent is T)
                  return;
              parent = parent.Parent as FrameworkElement;
          }
      }
      /// <summary>
      /// The search starts above element, so element itself never counts. It returns null at the
      /// logical root.
      /// </summary>
      [DebuggerStepThrough]
      public static T FindLogicalParent<T>(this DependencyObject element) where T : class
      {
          var parent = LogicalTreeHelper.GetParent(element);

          while (parent != null)
          {
              if (parent is T)
              {
                  return parent as T;
              }
              parent = LogicalTreeHelper.GetParent(parent);
          }
          return null;
      }
      /// <summary>
      /// A Run is swapped for its logical parent before any visual lookup. A Run inside a
      /// Hyperlink, a Hyperlink sender, or a Run with no parent gives null without VisualTreeHelper
      /// being called.
      /// </summary>
      [DebuggerStepThrough]
      public static T FindVisualParent<T>(this DependencyObject sender) where T : class
      {
          if (sender is Run run)
              sender = run.Parent;
          if (sender is Hyperlink)
              return null;

          if (sender == null)
              return null;
          
          var parent = VisualTreeHelper.GetParent(sender);
          if (parent is T)
              return parent as T;

          if (parent != null)
              return FindVisualParent<T>(parent);
          return null;
      }
      /// <summary>
      /// Starts from child's parent, so IsVisualParentOf(x, x) is false unless x shows up above
      /// itself. Each ancestor is compared to parent by reference.
      /// </summary>
      [DebuggerStepThrough]
      public static bool IsVisualParentOf(this DependencyObject parent, DependencyObject child)
      {
          if (child is Hyperlink)
              return false;
          if (child == null)
              return false;
          if (parent == null)
              return false;

          var childsParent = VisualTreeHelper.GetParent(child);

          // Current Retrieved Parent is the desired parent
          if (childsParent == parent)
          {
              return true;
          }

          // Retrieved VisualTree Parent is not the desired parent
          else if (childsParent != null)
          {
              return IsVisualParentOf(parent, childsParent);
          }

          // Reached The End Of Tree But Haven't Found One
          else
          {
              return false;
          }
      }
      /// <summary>
      /// When the callback returns false, that child's subtree is skipped but its later siblings
      /// are still visited. The child count is read again on each pass of the loop.
      /// </summary>
      [DebuggerStepThrough]
      public static void ApplyToAllVisualChildren(this System.Windows.Media.Visual visual, Func<Visual, bool> callback)
      {
          for (int index = 0; index < VisualTreeHelper.GetChildrenCount(visual); index++)
          {
              var child = (Visual)VisualTreeHelper.GetChild(visual, index);
              if (callback(child))
              {
                  ApplyToAllVisualChildren(child, callback);
              }
          }
      }
      /// <summary>
      /// Because the enumeration is postorder, a focusable visible descendant wins over an
      /// enclosing focusable container, and earlier siblings win over later ones. UIElement3D is
      /// tested on its own because it does not derive from UIElement. ContentElement has no
      /// IsVisible, so only Focusable is checked for it.
      /// </summary>
      public static void FocusBestDescendant(this System.Windows.DependencyObject depoObj)
      {

          var candidate = 
              depoObj
                  .FindVisualChildrenPostorder<object>()
                  .Where(c =>
                  {
                      if (c is UIElement uiElem)
                          return uiElem.Focusable && uiElem.IsVisible;
                      if (c is UIElement3D uiElem3d)
                          return uiElem3d.Focusable && uiElem3d.IsVisible;
                      if (c is ContentElement contElem)
                          return contElem.Focusable;

                      return false;
                  }
                  )
                  .FirstOrDefault();
          // Only FrameworkElement, UIElement3D and ContentElement candidates get keyboard focus.
          // Any other candidate, or none, leaves focus unchanged.
          if (candidate is FrameworkElement fwelem)
              Keyboard.Focus(fwelem);
          else if (candidate is UIElement3D u3delem)
              Keyboard.Focus(u3delem);
          else if (candidate is ContentElement celem)
              Keyboard.Focus(celem);
      }
  }
}
