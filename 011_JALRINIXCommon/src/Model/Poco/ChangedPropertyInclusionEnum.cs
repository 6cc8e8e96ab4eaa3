using System;

namespace JALRINIX.Common.Model.Poco {
   /// <summary>
   /// The values are bit flags, so they may be combined with bitwise or; ShowAll is zero and
   /// therefore means no flag is set.
   /// </summary>
   [Flags]
   public enum ChangedPropertyInclusionEnum {
      /// <summary>
      /// Alle propertys werden erfasst.
      /// </summary>
      ShowAll = 0,
      /// <summary>
      /// Calced Propertys werden ignoriert
      /// </summary>
      HideCalced = 1 << 0,
      /// <summary>
      /// Subpropertys werden ignoriert.
      /// </summary>
      HideSubfields = 1 << 1,
      /// <summary>
      /// Calced und Subpropertys werden ignoriert.
      /// </summary>
      HideDerived = (HideCalced | HideSubfields),
   }
}
