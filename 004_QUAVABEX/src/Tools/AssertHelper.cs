using System;
using QUAVABEX.Text;

namespace QUAVABEX.Tools
{
   /// <summary>
   /// Collection of Tools supporting Asserts
   /// </summary>
   public static class AssertHelper
   {
      /// <summary>
      /// Small Helper function to use with 3rd party Asser-classes. 
      /// Can be used to create userfriendly and more detailed Assert-Messages based on your business-logic.
      /// </summary>
      public static string AssertToStringHelper()
      {
         // Null lets the calling assert fall back to its own default message.
         return null;
      }

      /// <summary>
      /// Small Helper function to use with 3rd party Asser-classes. 
      /// Can be used to create userfriendly and more detailed Assert-Messages based on your business-logic.
      /// </summary>
      public static string AssertToStringHelper(string message)
      {
         return message;
      }

      /// <summary>
      /// Small Helper function to use with 3rd party Asser-classes. 
      /// Can be used to create userfriendly and more detailed Assert-Messages based on your business-logic.
      /// </summary>
      public static string AssertToStringHelper(string message, string detailMessage)
      {
         // Message and detail are joined with a line break through
         // StringTools.JoinNonEmptyTrimmed.
         return StringTools.JoinNonEmptyTrimmed(Environment.NewLine, message, detailMessage);
      }

      /// <summary>
      /// Small Helper function to use with 3rd party Asser-classes. 
      /// Can be used to create userfriendly and more detailed Assert-Messages based on your business-logic.
      /// </summary>
      public static string AssertToStringHelper(string message, string detailMessageFormat, params object[] args)
      {
         // string.Format throws if the format is null or references more arguments than args
         // holds.
         return StringTools.JoinNonEmptyTrimmed(Environment.NewLine, message, string.Format(detailMessageFormat, args));
      }
   }
}
