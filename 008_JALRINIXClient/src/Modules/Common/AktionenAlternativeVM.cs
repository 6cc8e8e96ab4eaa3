/*
 * Wraps an AktionenAlternativePoco for binding. Id, Typ, Gruppe, PZN and Bezeichnung pass through
 * to the Poco with change notification. Warnung and EditedWhileFilterActive are held only in the
 * view model and not in the Poco.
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
    public class AktionenAlternativeVM : BackedViewModel<AktionenAlternativePoco>, IIdentifyVM
    {
    
        public AktionenAlternativeVM() : this(new AktionenAlternativePoco())
        {
        }

        public AktionenAlternativeVM(AktionenAlternativePoco poco) : base(poco)
        {
        }

public			int		Id
{
  get { return Poco.Id; }
  set { if (!Poco.Id.Equals(value)) {Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			AktionenAlternativeTyp		Typ
{
  get { return Poco.Typ; }
  set { if (!Poco.Typ.Equals(value)) {Poco.Typ = value; UpdateCalcedFields(); RaisePropertyChanged();} }
}
public			int		Gruppe
{
  get { return Poco.Gruppe; }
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

public			bool	IsEqualKey(IIdentifyVM other)
{
	// GetType equality demands the exact same runtime type, so a derived instance never matches a
	// base one. The key test itself is left to the Poco's EqualsKey.
	if (other != null && other.GetType() == GetType())
	{
		AktionenAlternativeVM model = other as AktionenAlternativeVM;
		if (model != null)
		{
			return model.Poco.EqualsKey(Poco);
		}
	}
	return false;
}
    
		/// <summary>
		/// Plain auto-property, so changing it raises no PropertyChanged.
		/// </summary>
		public Boolean EditedWhileFilterActive
		{
			get;
			set;
		}
private	string _warnung;
public	string Warnung 
{
	get  {return this._warnung; }
	set { SetProperty(ref _warnung, value, nameof(Warnung)); }
}
public			string TypBeschreibung
{
  // Enum ToString gives the member name, or the number as text when Typ holds an undefined value.
  get { return Typ.ToString(); }
}
            }
}
