/*
 * Exposes an AlphascheinMatchPoco as a bindable viewmodel. The poco ties references to an
 * Alphaschein, an AlphascheinPosition and a WareneingangPosition to a Menge and an Art. The three
 * references are wrapped in their own viewmodels in the constructor. Id, Menge and Art are read
 * and written directly on the backing Poco, and each setter recalculates through
 * UpdateCalcedFields before raising its notification.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    #pragma warning disable CS1572, CS1573
    ///<summary>Viewmodel of AlphascheinMatchPoco</summary>
    public class AlphascheinMatchVM : BackedViewModel<JALRINIX.Common.Model.Poco.AlphascheinMatchPoco>
    {
        #region Fields
        
        /// <summary>
        /// Each of the three wrapper fields is filled only in the constructor or by its private
        /// setter. Replacing a reference directly on the poco therefore leaves the wrapper on the
        /// old child.
        /// </summary>
        private AlphascheinVM _Alphaschein;
        
        private AlphascheinPositionVM _AlphascheinPosition;
        
        private WareneingangPositionVM _WareneingangPosition;
        
        #endregion Fields
    
        #region Constructors
        
        ///<summary>Initializes a new instance of the <see cref="AlphascheinMatchVM"/> class.</summary>
        public AlphascheinMatchVM()
        :this(new JALRINIX.Common.Model.Poco.AlphascheinMatchPoco())
        {
        }
        ///<summary>Initializes a new instance of the <see cref="AlphascheinMatchVM"/> class.</summary>
        ///<param name="poco">The poco backing this viewmodel.</param>
        public AlphascheinMatchVM(JALRINIX.Common.Model.Poco.AlphascheinMatchPoco poco) : base(poco)
        {
			#pragma warning disable CS0252, CS0253
			// Each reference is wrapped on its own, and any of the three may be null without
			// affecting the others. For example, a poco with only a WareneingangPosition yields
			// null Alphaschein and AlphascheinPosition.
			_Alphaschein = poco.Alphaschein != null ? new AlphascheinVM(poco.Alphaschein) : null;
			_AlphascheinPosition = poco.AlphascheinPosition != null ? new AlphascheinPositionVM(poco.AlphascheinPosition) : null;
			_WareneingangPosition = poco.WareneingangPosition != null ? new WareneingangPositionVM(poco.WareneingangPosition) : null;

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
        
        public AlphascheinVM Alphaschein

        {
            #pragma warning disable CS0252, CS0253
            get => _Alphaschein;
            // The callback stores _Alphaschein's Poco, or null, back into the backing poco and
            // then recalculates. AlphascheinPosition and WareneingangPosition follow the same
            // pattern.
            private set => SetProperty(ref _Alphaschein, value, () => {Poco.Alphaschein = _Alphaschein?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public AlphascheinPositionVM AlphascheinPosition

        {
            #pragma warning disable CS0252, CS0253
            get => _AlphascheinPosition;
            private set => SetProperty(ref _AlphascheinPosition, value, () => {Poco.AlphascheinPosition = _AlphascheinPosition?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public WareneingangPositionVM WareneingangPosition

        {
            #pragma warning disable CS0252, CS0253
            get => _WareneingangPosition;
            private set => SetProperty(ref _WareneingangPosition, value, () => {Poco.WareneingangPosition = _WareneingangPosition?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public decimal Menge

        {
            get { return Poco.Menge; }
            set
            {
                // Decimal comparison is by numeric value, not scale. Setting 2.50 when Menge holds
                // 2.5 counts as unchanged, so the poco keeps 2.5 and no notification is raised.
                if (Poco.Menge != value)
                {
                    Poco.Menge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Menge));
                }
            }
        }
        
        public AlphascheinMatchArt Art

        {
            get { return Poco.Art; }
            set
            {
                if (Poco.Art != value)
                {
                    Poco.Art = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Art));
                }
            }
        }
        #endregion Properties
    }
}
#pragma warning restore CS1572, CS1573
