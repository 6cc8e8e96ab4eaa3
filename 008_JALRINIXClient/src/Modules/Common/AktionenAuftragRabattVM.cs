/*
 * Wraps an AktionenAuftragRabattPoco for binding and exposes its amounts and quantities as
 * notifying properties that read from and write to the Poco. It links to four related records:
 * session, order, contract and contract position. Each link is held as its own wrapper, built in
 * the constructor from the Poco's object and kept in step with the Poco through the private
 * setters. Value setters follow one order: compare, write to the Poco, call UpdateCalcedFields,
 * then notify.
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
    public class AktionenAuftragRabattVM : BackedViewModel<AktionenAuftragRabattPoco>
    {
    
        /// <summary>
        /// One wrapper field per linked Poco. Each stays null when the Poco has no such link.
        /// </summary>
        private AktionenSessionVM _ZuAktionenSession;
        private AktionenAuftragVM _ZuAktionenAuftrag;
        private KontraktVM _ZuKontrakt;
        private KontraktPositionVM _ZuKontraktPosition;
        public AktionenAuftragRabattVM() : this(new AktionenAuftragRabattPoco())
        {
        }

        public AktionenAuftragRabattVM(AktionenAuftragRabattPoco poco) : base(poco)
        {
            // Each link is wrapped on its own, so a null link leaves only that wrapper null and
            // the other three are still built.
            _ZuAktionenSession = Poco.ZuAktionenSession != null ? new AktionenSessionVM(Poco.ZuAktionenSession) : null;
            _ZuAktionenAuftrag = Poco.ZuAktionenAuftrag != null ? new AktionenAuftragVM(Poco.ZuAktionenAuftrag) : null;
            _ZuKontrakt = Poco.ZuKontrakt != null ? new KontraktVM(Poco.ZuKontrakt) : null;
            _ZuKontraktPosition = Poco.ZuKontraktPosition != null ? new KontraktPositionVM(Poco.ZuKontraktPosition) : null;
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
    // Replacing the wrapper also rewrites Poco.ZuAktionenSession through the callback, with null
    // when the new wrapper is null. The order, contract and contract position setters work the
    // same way for their links.
    private set { SetProperty( ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}

public       AktionenAuftragVM  ZuAktionenAuftrag
{
    get { return _ZuAktionenAuftrag; }
    private set { SetProperty( ref _ZuAktionenAuftrag, value, () => { Poco.ZuAktionenAuftrag = _ZuAktionenAuftrag?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}

public       KontraktVM  ZuKontrakt
{
    get { return _ZuKontrakt; }
    private set { SetProperty( ref _ZuKontrakt, value, () => { Poco.ZuKontrakt = _ZuKontrakt?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}

public       KontraktPositionVM  ZuKontraktPosition
{
    get { return _ZuKontraktPosition; }
    private set { SetProperty( ref _ZuKontraktPosition, value, () => { Poco.ZuKontraktPosition = _ZuKontraktPosition?.Poco;
                                                                         UpdateCalcedFields();
                                                                       } ); }
}
public			decimal		RabattBisher
{
  get { return Poco.RabattBisher; }
  // Decimal equality ignores scale, so changing 2.5 to 2.50 counts as no change and the Poco keeps
  // 2.5.
  set { if (!Poco.RabattBisher.Equals(value)) {Poco.RabattBisher = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			bool		OnlyForSession
{
  get { return Poco.OnlyForSession; }
  // Also notifies OnlyForSession_EnumText, which is computed from this flag and cannot notify by
  // itself.
  set { if (!Poco.OnlyForSession.Equals(value)) {Poco.OnlyForSession = value; UpdateCalcedFields(); RaisePropertyChanged();
                                                                                                            RaisePropertyChanged("OnlyForSession_EnumText");} }
}
public			string OnlyForSession_EnumText
{
  // false gives "Nein", true gives "Ja".
  get { return OnlyForSession == false ? "Nein" : "Ja"; }
}
public			int		MengeStaffel
{
  get { return Poco.MengeStaffel; }
  set { if (!Poco.MengeStaffel.Equals(value)) {Poco.MengeStaffel = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal		WertStaffel
{
  get { return Poco.WertStaffel; }
  set { if (!Poco.WertStaffel.Equals(value)) {Poco.WertStaffel = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		MengeNaturalRabatt
{
  get { return Poco.MengeNaturalRabatt; }
  set { if (!Poco.MengeNaturalRabatt.Equals(value)) {Poco.MengeNaturalRabatt = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		MengeCalc
{
  get { return Poco.MengeCalc; }
  set { if (!Poco.MengeCalc.Equals(value)) {Poco.MengeCalc = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal		WertCalc
{
  get { return Poco.WertCalc; }
  set { if (!Poco.WertCalc.Equals(value)) {Poco.WertCalc = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal?		RabattCalc
{
  get { return Poco.RabattCalc; }
  // On the nullable decimal, null to 0 is a change, because a null Nullable equals only null.
  set { if (!Poco.RabattCalc.Equals(value)) {Poco.RabattCalc = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal?		RabattGlobal
{
  get { return Poco.RabattGlobal; }
  set { if (!Poco.RabattGlobal.Equals(value)) {Poco.RabattGlobal = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			decimal		RabattBereitsAusbezahlt
{
  get { return Poco.RabattBereitsAusbezahlt; }
  // Same scale rule as RabattBisher: 0.0 to 0.00 writes nothing and raises nothing.
  set { if (!Poco.RabattBereitsAusbezahlt.Equals(value)) {Poco.RabattBereitsAusbezahlt = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
    }
}
