/*
 * Wraps an AbsatzstatistikPoco for data binding: a key, a product number, a year and twelve
 * nullable monthly values, each read from and written to the wrapped poco. Every public setter
 * writes only when the value differs, then calls UpdateCalcedFields before raising
 * PropertyChanged, so a listener reacting to the event sees the recomputed state. The one
 * reference, ZuAktionenSession, is held as a child view model built from the poco when the object
 * is constructed.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class AbsatzstatistikVM : BackedViewModel<AbsatzstatistikPoco>
    {
        /// <summary>
        /// Routes a fresh AbsatzstatistikPoco through the main constructor, so the same wrapping
        /// and recompute steps apply.
        /// </summary>
        public AbsatzstatistikVM() : this(new AbsatzstatistikPoco()) { }

        public AbsatzstatistikVM(AbsatzstatistikPoco poco) : base(poco)
        {
            // Sets the backing field directly, skipping the private setter, so its callback does
            // not write back to Poco or recompute here. A null session stays null rather than
            // becoming a wrapper around null, and UpdateCalcedFields then runs once for the whole
            // object.
            _ZuAktionenSession = Poco.ZuAktionenSession != null ? new AktionenSessionVM(Poco.ZuAktionenSession) : null;
            UpdateCalcedFields();
        }

        #region Properties

        public int Id
        {
            get { return Poco.Id; }
            // The default comparer check means assigning the current value, for example setting Id
            // to 7 when it is already 7, writes nothing, recomputes nothing and raises no event.
            set { if (!EqualityComparer<int>.Default.Equals(Poco.Id, value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } }
        }

        private AktionenSessionVM _ZuAktionenSession;
        public AktionenSessionVM ZuAktionenSession
        {
            get { return _ZuAktionenSession; }
            // The callback copies the child's poco back into Poco.ZuAktionenSession, or null when
            // the child is cleared, so the poco reference matches the view model reference before
            // derived fields are recomputed.
            private set { SetProperty(ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco; UpdateCalcedFields(); }); }
        }

        public int PZN
        {
            get { return Poco.PZN; }
            set { if (!EqualityComparer<int>.Default.Equals(Poco.PZN, value)) { Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(PZN)); } }
        }

        public int Jahr
        {
            get { return Poco.Jahr; }
            set { if (!EqualityComparer<int>.Default.Equals(Poco.Jahr, value)) { Poco.Jahr = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Jahr)); } }
        }

        public int? Monat01
        {
            get { return Poco.Monat01; }
            // Uses the int? comparer, so null and 0 count as different: changing Monat01 from null
            // to 0 writes, recomputes and notifies, while null to null does nothing. Monat02 to
            // Monat12 follow the same rule.
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat01, value)) { Poco.Monat01 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat01)); } }
        }

        public int? Monat02
        {
            get { return Poco.Monat02; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat02, value)) { Poco.Monat02 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat02)); } }
        }

        public int? Monat03
        {
            get { return Poco.Monat03; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat03, value)) { Poco.Monat03 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat03)); } }
        }

        public int? Monat04
        {
            get { return Poco.Monat04; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat04, value)) { Poco.Monat04 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat04)); } }
        }

        public int? Monat05
        {
            get { return Poco.Monat05; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat05, value)) { Poco.Monat05 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat05)); } }
        }

        public int? Monat06
        {
            get { return Poco.Monat06; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat06, value)) { Poco.Monat06 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat06)); } }
        }

        public int? Monat07
        {
            get { return Poco.Monat07; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat07, value)) { Poco.Monat07 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat07)); } }
        }

        public int? Monat08
        {
            get { return Poco.Monat08; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat08, value)) { Poco.Monat08 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat08)); } }
        }

        public int? Monat09
        {
            get { return Poco.Monat09; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat09, value)) { Poco.Monat09 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat09)); } }
        }

        public int? Monat10
        {
            get { return Poco.Monat10; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat10, value)) { Poco.Monat10 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat10)); } }
        }

        public int? Monat11
        {
            get { return Poco.Monat11; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat11, value)) { Poco.Monat11 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat11)); } }
        }

        public int? Monat12
        {
            get { return Poco.Monat12; }
            set { if (!EqualityComparer<int?>.Default.Equals(Poco.Monat12, value)) { Poco.Monat12 = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Monat12)); } }
        }

        #endregion
    }
}
