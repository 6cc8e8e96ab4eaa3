/*
 * Presents an AlphascheinBestellungPoco to the UI. Id, PosNr, Bestellnummer and Datum pass
 * straight through to the backing Poco, and Kopf is exposed as an AlphascheinVM built from
 * poco.Kopf when the viewmodel is created. Each scalar setter compares, writes the Poco, calls
 * UpdateCalcedFields and then raises the change notification, in that order.
 */
using JALRINIX.Common.Model.Poco;
using System;

namespace JALRINIX.Client.Modules.Common
{
    #pragma warning disable CS1572, CS1573
    ///<summary>Viewmodel of AlphascheinBestellungPoco</summary>
    public class AlphascheinBestellungVM : BackedViewModel<JALRINIX.Common.Model.Poco.AlphascheinBestellungPoco>
    {
        #region Fields
        
        private AlphascheinVM _Kopf;
        
        #endregion Fields
    
        #region Constructors
        
        ///<summary>Initializes a new instance of the <see cref="AlphascheinBestellungVM"/> class.</summary>
        public AlphascheinBestellungVM()
        :this(new JALRINIX.Common.Model.Poco.AlphascheinBestellungPoco())
        {
        }
        ///<summary>Initializes a new instance of the <see cref="AlphascheinBestellungVM"/> class.</summary>
        ///<param name="poco">The poco backing this viewmodel.</param>
        public AlphascheinBestellungVM(JALRINIX.Common.Model.Poco.AlphascheinBestellungPoco poco) : base(poco)
        {
			#pragma warning disable CS0252, CS0253
			// A null Kopf stays null rather than becoming an empty AlphascheinVM. A null poco
			// throws NullReferenceException here.
			_Kopf = poco.Kopf != null ? new AlphascheinVM(poco.Kopf) : null;

            UpdateCalcedFields();
			#pragma warning restore CS0252, CS0253
        }
        #endregion Constructors

        #region Properties
        
        public int Id

        {
            get { return Poco.Id; }
            set
            {
                if (Poco.Id != value)
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }
        
        public AlphascheinVM Kopf

        {
            #pragma warning disable CS0252, CS0253
            get => _Kopf;
            // Reassigning Kopf writes the wrapper's Poco, or null, back into Poco.Kopf, so the
            // poco and the wrapper refer to the same object.
            private set => SetProperty(ref _Kopf, value, () => {Poco.Kopf = _Kopf?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public int PosNr

        {
            get { return Poco.PosNr; }
            set
            {
                if (Poco.PosNr != value)
                {
                    Poco.PosNr = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(PosNr));
                }
            }
        }
        
        public string Bestellnummer

        {
            get { return Poco.Bestellnummer; }
            set
            {
                // String != compares by value and ordinally. Changing "A1" to "a1" counts as a
                // change, and so does switching between null and an empty string.
                if (Poco.Bestellnummer != value)
                {
                    Poco.Bestellnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Bestellnummer));
                }
            }
        }
        
        public System.DateTime Datum

        {
            get { return Poco.Datum; }
            set
            {
                if (Poco.Datum != value)
                {
                    Poco.Datum = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Datum));
                }
            }
        }
        #endregion Properties
    }
}
#pragma warning restore CS1572, CS1573
