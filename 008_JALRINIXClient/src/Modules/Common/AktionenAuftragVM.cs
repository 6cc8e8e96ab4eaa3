/*
 * Wraps an AktionenAuftragPoco for binding. Document number, position, date, PZN, quantity, value
 * and two flags pass through to the Poco with change notification. The constructor wraps the
 * linked session Poco, if any, in a new AktionenSessionVM and then runs UpdateCalcedFields. Each
 * setter that sees a new value writes the Poco, recalculates, then notifies.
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
    public class AktionenAuftragVM : BackedViewModel<AktionenAuftragPoco>
    {
    
        private AktionenSessionVM _ZuAktionenSession;
        public AktionenAuftragVM() : this(new AktionenAuftragPoco())
        {
        }

        public AktionenAuftragVM(AktionenAuftragPoco poco) : base(poco)
        {
            // A null session in the Poco gives a null wrapper.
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
    // The callback keeps Poco.ZuAktionenSession pointing at the new wrapper's Poco, or at null.
    private set { SetProperty( ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}
public			string		BelegNummer
{
  get { return Poco.BelegNummer; }
  // Static string.Equals accepts null on either side and compares ordinally, so "a1" to "A1" is a
  // change while null to null is not.
  set { if (!string.Equals(Poco.BelegNummer, value)) {Poco.BelegNummer = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		BelegPositionNummer
{
  get { return Poco.BelegPositionNummer; }
  set { if (!string.Equals(Poco.BelegPositionNummer, value)) {Poco.BelegPositionNummer = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			DateTime		BelegDatum
{
  get { return Poco.BelegDatum; }
  // DateTime equality looks only at ticks, so a change of Kind with the same ticks is ignored.
  set { if (!Poco.BelegDatum.Equals(value)) {Poco.BelegDatum = value; UpdateCalcedFields(); RaisePropertyChanged();} }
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
  set { if (!Poco.Wert.Equals(value)) {Poco.Wert = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			bool		Ueberweiser
{
  get { return Poco.Ueberweiser; }
  set { if (!Poco.Ueberweiser.Equals(value)) {Poco.Ueberweiser = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            // The extra notification refreshes
                                                                                                            // Ueberweiser_EnumText, which derives "Ja" or "Nein"
                                                                                                            // from this flag.
                                                                                                            RaisePropertyChanged("Ueberweiser_EnumText");} }
}
public			string Ueberweiser_EnumText
{
  get { return Ueberweiser == false ? "Nein" : "Ja"; }
}
public			bool		OnlyForSession
{
  get { return Poco.OnlyForSession; }
  set { if (!Poco.OnlyForSession.Equals(value)) {Poco.OnlyForSession = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            // OnlyForSession_EnumText is refreshed the same way,
                                                                                                            // since it has no setter of its own.
                                                                                                            RaisePropertyChanged("OnlyForSession_EnumText");} }
}
public			string OnlyForSession_EnumText
{
  get { return OnlyForSession == false ? "Nein" : "Ja"; }
}
    }
}
