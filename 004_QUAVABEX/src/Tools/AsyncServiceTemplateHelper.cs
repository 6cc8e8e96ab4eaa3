/*
 * Reflection helpers that choose which public methods of a type can be wrapped and render their
 * parameters and types as C# source text. Method selection drops property and event accessors and
 * any method with a ref or out parameter. Type names all go through one path. By-ref types get a
 * "ref " prefix, and pointer types throw NotImplementedException. Generic types are rebuilt as
 * Name<Args>, with each argument formatted recursively by the same short or global::-qualified
 * variant. Other types lose their namespace, and the '+' of a nested type becomes '.'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace QUAVABEX.Tools
{
   public class AsyncServiceTemplateHelper
   {
      public static IEnumerable<MethodInfo> GetMethodsEligibleForAsyncTransformation(Type type)
      {
         // GetMethods returns only public methods, both static and instance, inherited ones
         // included.
         return type.GetMethods().Where(m => IsMethodEligibleForAsyncTransformation(m));
      }

      public static bool IsMethodEligibleForAsyncTransformation(MethodInfo m)
      {
         return IsNotSpecialMethod(m) && !m.GetParameters().Any(p => p.ParameterType.IsByRef);
      }

      public static bool IsNotSpecialMethod(MethodInfo m)
      {
         return IsNotProperty(m) && IsNotEventProperty(m);
      }

      public static bool IsNotProperty(MethodInfo m)
      {
         // An accessor is recognised by the IsSpecialName flag plus its prefix, so an ordinary
         // method named get_X without the flag still counts as eligible.
         return !m.IsSpecialName || (!m.Name.StartsWith("get_") && !m.Name.StartsWith("set_"));
      }

      public static bool IsNotEventProperty(MethodInfo m)
      {
         return !m.IsSpecialName || (!m.Name.StartsWith("add_") && !m.Name.StartsWith("remove_"));
      }

      public static string GetParamsWithFullTypeNames(MethodInfo method)
      {
         return string.Join(", ", method.GetParameters().Select(p => GetFriendlyFullTypeName(p.ParameterType) + " " + p.Name));
      }

      public static string GetParamsWithTypes(MethodInfo method)
      {
         return string.Join(", ", method.GetParameters().Select(p => GetFriendlyTypeName(p.ParameterType) + " " + p.Name));
      }

      public static string GetParams(MethodInfo method)
      {
         // Yields only names, for a call site: the parameters "int a, out string b" become "a, out
         // b". IsOut is tested first because out parameters are by-ref too.
         return string.Join(", ", method.GetParameters().Select(p =>
         {
            string modifier = "";
            if (p.IsOut)
            {
               modifier = "out ";
            }
            else if (p.ParameterType.IsByRef)
            {
               modifier = "ref ";
            }
            return modifier + p.Name;
         }));
      }

      public static string GetFriendlyTypeName(Type type, string postfix = "")
      {
         return GetFriendlyTypeName_Internal(type, postfix, false);
      }

      public static string GetFriendlyFullTypeName(Type type, string postfix = "")
      {
         return GetFriendlyTypeName_Internal(type, postfix, true);
      }

      private static string GetFriendlyTypeName_Internal(Type type, string postfix, bool fqnsName)
      {
         // The chosen delegate decides whether generic arguments are formatted short or fully
         // qualified, so that choice reaches every nesting level.
         var getFriendlyElementName = fqnsName ? (Func<Type, string, string>)GetFriendlyElementFullTypeName : GetFriendlyElementTypeName;

         if (type.IsByRef)
         {
            return "ref " + getFriendlyElementName(type.GetElementType(), postfix);
         }
         else if (type.IsPointer)
         {
            throw new NotImplementedException("Pointer are currently not supported");
         }
         else
         {
            return getFriendlyElementName(type, postfix);
         }
      }

      public static string GetFriendlyElementFullTypeName(Type type, string postfix = "")
      {
         // Build the prefix.
         var name = GetFriendlyElementTypeName_Internal(type, postfix, GetFriendlyFullTypeName);
         if (name != "void" && !type.IsGenericParameter)
         {
            // void and generic parameters stay bare. A type without a namespace gets just "global::". Example: List<int>
            // becomes "global::System.Collections.Generic.List<global::System.Int32>".
            name = "global::" + type.Namespace + (type.Namespace == null ? "" : ".") + name;
         }
         return name;
      }
      public static string GetFriendlyElementTypeName(Type type, string postfix = "")
      {
         return GetFriendlyElementTypeName_Internal(type, postfix, GetFriendlyTypeName);
      }

      private static string GetFriendlyElementTypeName_Internal(Type type, string postfix, Func<Type, string, string> getTypeNameForInnerTypes)
      {
         if (type == typeof(void))
         {
            return "void";
         }

         if (type.IsGenericParameter)
         {
            // Type parameters such as T keep their declared name, and the postfix is still
            // appended here.
            return type.Name + postfix;
         }

         if (type.IsGenericType)
         {
            var sb = new StringBuilder();
            var name = type.Name;

            // Format the generic type's name.
            var backtickIndex = name.IndexOf("`");

            // Cuts off the arity marker, so "Dictionary`2" becomes "Dictionary". The postfix goes
            // before '<', so the postfix "Async" gives "DictionaryAsync<...>".
            sb.Append(name.Substring(0, backtickIndex));
            sb.Append(postfix);

            sb.Append('<');

            // Write the generic arguments.
            var innerTypes = type.GetGenericArguments();

            bool first = true;
            foreach (var innerType in innerTypes)
            {
               if (!first)
               {
                  sb.Append(", ");
               }
               // Inner type parameters are written bare, with no postfix and never qualified with
               // global::.
               if (innerType.IsGenericParameter)
               {
                  sb.Append(innerType.Name);
               }
               else
               {
                  // Recursively format "subtypes":
                  sb.Append(getTypeNameForInnerTypes(innerType, ""));
               }
               first = false;
            }
            sb.Append('>');

            return sb.ToString();
         }
         // no generic type
         return type.FullName.Substring((type.Namespace?.Length ?? -1) + 1).Replace('+', '.') + postfix;
      }
   }
}
