/*
 * Wraps an AktionenBestellInfoPoco for binding. Every order-info property reads from and writes to
 * the Poco, and the linked session is wrapped in the constructor as an AktionenSessionVM. Setters
 * skip equal values; otherwise they write the Poco, run UpdateCalcedFields and raise
 * PropertyChanged. The boolean Unguenstig also refreshes its Ja/Nein text.
 */
using System;
using System.Runtime.CompilerServices;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;
using Unity;
using JALRINIX.Common.Services;
using QUAVABEX.Logging;
using Microsoft.Extensions.Logging;
using Sentry.Protocol;

namespace JALRINIX.Client.Modules.Common
{
    public class AktionenBestellInfoVM : BackedViewModel<AktionenBestellInfoPoco>
    {
    
        private AktionenSessionVM _ZuAktionenSession;
        public AktionenBestellInfoVM() : this(new AktionenBestellInfoPoco())
        {
        }

        public AktionenBestellInfoVM(AktionenBestellInfoPoco poco) : base(poco)
        {
            // Left null when the Poco has no session.
            _ZuAktionenSession = Poco.ZuAktionenSession != null ? new AktionenSessionVM(Poco.ZuAktionenSession) : null;
            UpdateCalcedFields();
        }

public			int		Id
{
  get { return Poco.Id; }
  set { if (!Poco.Id.Equals(value)) {Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}

public       AktionenSessionVM  ZuAktionenSession
{
    get { return _ZuAktionenSession; }
    // Setting the wrapper rewrites Poco.ZuAktionenSession from it, so the Poco follows the
    // wrapper, null included.
    private set { SetProperty( ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}
public			AktionenBestellInfoTyp		Typ
{
  get { return Poco.Typ; }
  // Equals on the enum boxes the value and compares type and underlying value, so selecting the
  // current Typ again raises nothing.
  set { if (!Poco.Typ.Equals(value)) {Poco.Typ = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			bool		Unguenstig
{
  get { return Poco.Unguenstig; }
  set { if (!Poco.Unguenstig.Equals(value)) {Poco.Unguenstig = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            RaisePropertyChanged("Unguenstig_EnumText");} }
}
public			string Unguenstig_EnumText
{
  // false maps to "Nein", true to "Ja".
  get { return Unguenstig == false ? "Nein" : "Ja"; }
}
public			string		Vorgangsnummer
{
  get { return Poco.Vorgangsnummer; }
  set { if (!string.Equals(Poco.Vorgangsnummer, value)) {Poco.Vorgangsnummer = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		VorgangsPosNr
{
  get { return Poco.VorgangsPosNr; }
  set { if (!Poco.VorgangsPosNr.Equals(value)) {Poco.VorgangsPosNr = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			DateTime		BestellZeitpunkt
{
  get { return Poco.BestellZeitpunkt; }
  // BestellZeitpunkt compares by ticks only, so DateTimeKind does not count.
  set { if (!Poco.BestellZeitpunkt.Equals(value)) {Poco.BestellZeitpunkt = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		IDF
{
  get { return Poco.IDF; }
  // IDF and GHKennung are compared ordinally, so a change in case alone is written and notified.
  set { if (!string.Equals(Poco.IDF, value)) {Poco.IDF = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		GHKennung
{
  get { return Poco.GHKennung; }
  set { if (!string.Equals(Poco.GHKennung, value)) {Poco.GHKennung = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		LieferantName
{
  get { return Poco.LieferantName; }
  set { if (!string.Equals(Poco.LieferantName, value)) {Poco.LieferantName = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		PZN
{
  get { return Poco.PZN; }
  set { if (!Poco.PZN.Equals(value)) {Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		Menge
{
  get { return Poco.Menge; }
  set { if (!Poco.Menge.Equals(value)) {Poco.Menge = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal		Wert
{
  get { return Poco.Wert; }
  // Decimal equality ignores trailing zeros, so 10.0 to 10.00 is not a change.
  set { if (!Poco.Wert.Equals(value)) {Poco.Wert = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
    }
}
