/*
 * Wraps an AktionenProduktVerknuepfungPoco for binding. It links a PZN to a referenced PZN and
 * description under a Satzart, and every property reads and writes the Poco. The session link is
 * wrapped in the constructor and kept in step through the private setter's callback.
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
    public class AktionenProduktVerknuepfungVM : BackedViewModel<AktionenProduktVerknuepfungPoco>
    {
    
        private AktionenSessionVM _ZuAktionenSession;
        public AktionenProduktVerknuepfungVM() : this(new AktionenProduktVerknuepfungPoco())
        {
        }

        public AktionenProduktVerknuepfungVM(AktionenProduktVerknuepfungPoco poco) : base(poco)
        {
            // A null session link leaves the wrapper null.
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
    // The callback writes the new wrapper's Poco, or null, back into Poco.ZuAktionenSession.
    private set { SetProperty( ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}
public			int		PZN
{
  get { return Poco.PZN; }
  set { if (!Poco.PZN.Equals(value)) {Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			ProduktVerknuepfungSatzartEnum		Satzart
{
  get { return Poco.Satzart; }
  // Satzart compares by enum value, so assigning the current type does nothing.
  set { if (!Poco.Satzart.Equals(value)) {Poco.Satzart = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		RefPZN
{
  get { return Poco.RefPZN; }
  set { if (!Poco.RefPZN.Equals(value)) {Poco.RefPZN = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			string		RefBezeichnung
{
  get { return Poco.RefBezeichnung; }
  // Ordinal string comparison: null to an empty string counts as a change and is notified.
  set { if (!string.Equals(Poco.RefBezeichnung, value)) {Poco.RefBezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
    }
}
