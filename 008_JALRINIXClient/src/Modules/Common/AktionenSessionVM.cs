/*
 * Wraps an AktionenSessionPoco for binding. Scalar properties read and write straight through to
 * the backing Poco, while AngelegtVon and ErledigtVon are held as UserVM wrappers built in the
 * constructor. Every scalar setter keeps one order: return when the value is unchanged, write the
 * Poco, call UpdateCalcedFields, then raise the change notification. The viewmodel keeps no copy
 * of scalar values, so anyone holding the same poco sees edits made here.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;

namespace JALRINIX.Client.Modules.Common
{
    #pragma warning disable CS1572, CS1573
    ///<summary>Viewmodel of AktionenSessionPoco</summary>
    public class AktionenSessionVM : BackedViewModel<JALRINIX.Common.Model.Poco.AktionenSessionPoco>
    {
        #region Fields
        
        /// <summary>
        /// Filled only in the constructor and by the private AngelegtVon setter, so replacing
        /// AngelegtVon directly on the poco later leaves this wrapper on the old user.
        /// </summary>
        private UserVM _AngelegtVon;
        
        private UserVM _ErledigtVon;
        
        #endregion Fields
    
        #region Constructors
        
        ///<summary>Initializes a new instance of the <see cref="AktionenSessionVM"/> class.</summary>
        public AktionenSessionVM()
        :this(new JALRINIX.Common.Model.Poco.AktionenSessionPoco())
        {
        }
        ///<summary>Initializes a new instance of the <see cref="AktionenSessionVM"/> class.</summary>
        ///<param name="poco">The poco backing this viewmodel.</param>
        public AktionenSessionVM(JALRINIX.Common.Model.Poco.AktionenSessionPoco poco) : base(poco)
        {
			#pragma warning disable CS0252, CS0253
			// A null poco throws NullReferenceException here. A null user stays null instead of
			// becoming an empty UserVM, so bindings to AngelegtVon and ErledigtVon must accept
			// null.
			_AngelegtVon = poco.AngelegtVon != null ? new UserVM(poco.AngelegtVon) : null;
			_ErledigtVon = poco.ErledigtVon != null ? new UserVM(poco.ErledigtVon) : null;

            // Runs after both wrappers are assigned, so the first recalculation sees them.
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
                // Writing the current value, such as 5 when Id is already 5, returns without
                // recalculating or notifying.
                if (Poco.Id != value)
                {
                    Poco.Id = value;
                    // Recalculation comes before the notification, so a handler reacting to the
                    // change sees state after UpdateCalcedFields has run.
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }
        
        public System.DateTime Start

        {
            get { return Poco.Start; }
            set
            {
                // DateTime equality compares ticks only, so the same time with another Kind counts
                // as unchanged and the poco keeps its old Kind.
                if (Poco.Start != value)
                {
                    Poco.Start = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Start));
                }
            }
        }
        
        public System.DateTime? ErledigtAm

        {
            get { return Poco.ErledigtAm; }
            set
            {
                // DateTime? comparison is lifted: null to null is equal and does nothing, while
                // null to a date or a date to null counts as a change and is written.
                if (Poco.ErledigtAm != value)
                {
                    Poco.ErledigtAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ErledigtAm));
                }
            }
        }
        
        public AktionenSessionStatus Status

        {
            get { return Poco.Status; }
            set
            {
                if (Poco.Status != value)
                {
                    Poco.Status = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }
        
        public UserVM AngelegtVon

        {
            #pragma warning disable CS0252, CS0253
            get => _AngelegtVon;
            // The callback passed to SetProperty copies _AngelegtVon's Poco, or null for a null
            // wrapper, into the backing poco and then recalculates. Because the setter is private,
            // only this class can replace the user.
            private set => SetProperty(ref _AngelegtVon, value, () => {Poco.AngelegtVon = _AngelegtVon?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public UserVM ErledigtVon

        {
            #pragma warning disable CS0252, CS0253
            get => _ErledigtVon;
            private set => SetProperty(ref _ErledigtVon, value, () => {Poco.ErledigtVon = _ErledigtVon?.Poco; UpdateCalcedFields();});
            #pragma warning restore CS0252, CS0253
        }
        
        public System.DateTime SAPCalculationTime

        {
            get { return Poco.SAPCalculationTime; }
            set
            {
                if (Poco.SAPCalculationTime != value)
                {
                    Poco.SAPCalculationTime = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(SAPCalculationTime));
                }
            }
        }
        
        public System.DateTime? LadeStart

        {
            get { return Poco.LadeStart; }
            set
            {
                if (Poco.LadeStart != value)
                {
                    Poco.LadeStart = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LadeStart));
                }
            }
        }
        
        public System.DateTime? LadeEnde

        {
            get { return Poco.LadeEnde; }
            set
            {
                if (Poco.LadeEnde != value)
                {
                    Poco.LadeEnde = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LadeEnde));
                }
            }
        }

        public SessionLadeschritt SessionLadeschritt

        {
            get { return Poco.SessionLadeschritt; }
            set
            {
                if (Poco.SessionLadeschritt != value)
                {
                    Poco.SessionLadeschritt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(SessionLadeschritt));
                }
            }
        }
        #endregion Properties
    }
}
#pragma warning restore CS1572, CS1573
