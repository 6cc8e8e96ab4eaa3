/*
 * Wraps a RueckstandSessionPoco for binding, and the poco holds all stored values. Scalar setters
 * write through to the poco only when the value changes, then refresh derived fields and raise
 * change notification. The users, the Vertriebsweg and the RekoLieferant node are wrapped in their
 * own view models at construction; when a wrapper is replaced, its poco is written back into this
 * poco.
 */
using QUAVABEX.UI;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using Prism.Events;
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Client.Modules.OffeneLieferungen;

namespace JALRINIX.Client.Modules.Common
{
    public class RueckstandSessionVM : BackedViewModel<RueckstandSessionPoco>
    {
        public RueckstandSessionVM()
            : this(new RueckstandSessionPoco())
        { }
        /// <summary>
        /// The nested wrappers go straight into the backing fields, so their sync callbacks don't
        /// run here. Any null poco reference stays a null wrapper. One UpdateCalcedFields call then
        /// sets the derived state.
        /// </summary>
        public RueckstandSessionVM(RueckstandSessionPoco poco)
            : base(poco)
        {
            _Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;
            _AngelegtVon = Poco.AngelegtVon != null ? new UserVM(Poco.AngelegtVon) : null;
            _ErledigtVon = Poco.ErledigtVon != null ? new UserVM(Poco.ErledigtVon) : null;
            _RekoLieferant = Poco.RekoLieferant != null ? new ArchiveNodeVM(Poco.RekoLieferant) : null;
            UpdateCalcedFields();
        }

        public int Id
        {
            get { return Poco.Id; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
        }

        public DateTime? Start
        {
            get { return Poco.Start; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.Start, value))
                {
                    Poco.Start = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Start");
                }
            }
        }

        public DateTime? ErledigtAm
        {
            get { return Poco.ErledigtAm; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.ErledigtAm, value))
                {
                    Poco.ErledigtAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ErledigtAm");
                }
            }
        }

        /// <summary>
        /// Nullable, so a session can have no status; a change between null and a value counts as a
        /// change and is written through.
        /// </summary>
        public RueckstandSessionStatus? Status
        {
            get { return Poco.Status; }
            set
            {
                if (!EqualityComparer<RueckstandSessionStatus?>.Default.Equals(Poco.Status, value))
                {
                    Poco.Status = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Status");
                }
            }
        }

        private VertriebswegVM _Vertriebsweg;
        /// <summary>
        /// This and the three wrapper properties below share a rule: the SetProperty callback
        /// copies the new wrapper's poco (or null) into this poco and refreshes derived fields, so
        /// the wrapper and the poco reference stay in step.
        /// </summary>
        public VertriebswegVM Vertriebsweg { get { return _Vertriebsweg; } private set { SetProperty(ref _Vertriebsweg, value, () => { Poco.Vertriebsweg = (_Vertriebsweg != null) ? _Vertriebsweg.Poco : null; UpdateCalcedFields(); }, "Vertriebsweg"); } }

        private UserVM _AngelegtVon;
        public UserVM AngelegtVon { get { return _AngelegtVon; } private set { SetProperty(ref _AngelegtVon, value, () => { Poco.AngelegtVon = (_AngelegtVon != null) ? _AngelegtVon.Poco : null; UpdateCalcedFields(); }, "AngelegtVon"); } }

        private UserVM _ErledigtVon;
        public UserVM ErledigtVon { get { return _ErledigtVon; } private set { SetProperty(ref _ErledigtVon, value, () => { Poco.ErledigtVon = (_ErledigtVon != null) ? _ErledigtVon.Poco : null; UpdateCalcedFields(); }, "ErledigtVon"); } }

        private ArchiveNodeVM _RekoLieferant;
        public ArchiveNodeVM RekoLieferant { get { return _RekoLieferant; } private set { SetProperty(ref _RekoLieferant, value, () => { Poco.RekoLieferant = (_RekoLieferant != null) ? _RekoLieferant.Poco : null; UpdateCalcedFields(); }, "RekoLieferant"); } }
    }
}
