/*
 * Invoice position contract built on the QUAVABEX key, copy and self-factory interfaces. It adds
 * EqualsFull beside key equality, read-only document and release data, IsKeyOnly, and a settable
 * nullable Matches_Wert.
 */
using System;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
   public interface IRechnungPositionPoco : IEqualityKey, ICopyable, ISelfFactory, ICopyIntoAble {
      bool              EqualsFull(object obj);
      string            Belegnummer        { get; }
      int               BelegnummerInt     { get; }
      DateTime          Belegdatum         { get; }
      decimal           Wert               { get; }
      decimal?          Matches_Wert       { get; set;}
      bool              IsKeyOnly          { get; }
      UserPoco          FreigegebenDurch   { get; }
      DateTime?         FreigegebenAm      { get; }
      bool              IstManuelleEvidenzPosition { get; }
   }
}
