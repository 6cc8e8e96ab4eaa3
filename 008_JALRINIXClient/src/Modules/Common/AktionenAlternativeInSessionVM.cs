/*
 * Wraps an AktionenAlternativeInSessionPoco for data binding. Every public property reads from and
 * writes to the wrapped Poco, so the Poco holds the data and the view model adds change
 * notification. The constructor wraps the Poco's linked session in its own AktionenSessionVM and
 * then runs UpdateCalcedFields. Each setter that sees a new value writes the Poco, recalculates,
 * then notifies.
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
    public class AktionenAlternativeInSessionVM : BackedViewModel<AktionenAlternativeInSessionPoco>
    {
    
        /// <summary>
        /// Wrapper for Poco.ZuAktionenSession, built in the constructor. It is a separate object
        /// from any other AktionenSessionVM that wraps the same session Poco.
        /// </summary>
        private AktionenSessionVM _ZuAktionenSession;
        public AktionenAlternativeInSessionVM() : this(new AktionenAlternativeInSessionPoco())
        {
        }

        public AktionenAlternativeInSessionVM(AktionenAlternativeInSessionPoco poco) : base(poco)
        {
            // A null session in the Poco leaves the wrapper null instead of wrapping an empty
            // Poco.
            _ZuAktionenSession = Poco.ZuAktionenSession != null ? new AktionenSessionVM(Poco.ZuAktionenSession) : null;
            UpdateCalcedFields();
        }

public			int		Id
{
  get { return Poco.Id; }
  // An equal value returns early, so assigning the current Id raises no PropertyChanged and skips
  // UpdateCalcedFields.
  set { if (!Poco.Id.Equals(value)) {Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}

public       AktionenSessionVM  ZuAktionenSession
{
    get { return _ZuAktionenSession; }
    // The callback points the Poco at the new wrapper's Poco, or at null when the wrapper is null,
    // so the Poco and the view model name the same session.
    private set { SetProperty( ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}
public			int?		Gruppe
{
  get { return Poco.Gruppe; }
  // Nullable Equals treats two nulls as equal, so null over null does nothing, while null to 5
  // counts as a change.
  set { if (!Poco.Gruppe.Equals(value)) {Poco.Gruppe = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		PZN
{
  get { return Poco.PZN; }
  set { if (!Poco.PZN.Equals(value)) {Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		Bezeichnung
{
  get { return Poco.Bezeichnung; }
  set { if (!string.Equals(Poco.Bezeichnung, value)) {Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		Lagerstand
{
  get { return Poco.Lagerstand; }
  set { if (!Poco.Lagerstand.Equals(value)) {Poco.Lagerstand = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			bool		InPlanungVerwenden
{
  get { return Poco.InPlanungVerwenden; }
  set { if (!Poco.InPlanungVerwenden.Equals(value)) {Poco.InPlanungVerwenden = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            // InPlanungVerwenden_EnumText has no setter of its
                                                                                                            // own, so this second notification is what refreshes
                                                                                                            // bound text.
                                                                                                            RaisePropertyChanged("InPlanungVerwenden_EnumText");} }
}
public			string InPlanungVerwenden_EnumText
{
  get { return InPlanungVerwenden == false ? "Nein" : "Ja"; }
}

public			DateTime?		FromMonth
{
  get { return Poco.FromMonth; }
  // DateTime equality compares ticks only, so a value with the same ticks but a different Kind
  // counts as unchanged and is not written.
  set { if (!Poco.FromMonth.Equals(value)) {Poco.FromMonth = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			DateTime?		ToMonth
{
  get { return Poco.ToMonth; }
  set { if (!Poco.ToMonth.Equals(value)) {Poco.ToMonth = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			bool		LagerKennzeichen
{
  get { return Poco.LagerKennzeichen; }
  set { if (!Poco.LagerKennzeichen.Equals(value)) {Poco.LagerKennzeichen = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            RaisePropertyChanged("LagerKennzeichen_EnumText");} }
}
public			string LagerKennzeichen_EnumText
{
  get { return LagerKennzeichen == false ? "Nein" : "Ja"; }
}
    }
}
