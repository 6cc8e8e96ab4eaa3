/*
 * Wraps an archive tree node record in a bindable view model and mirrors the whole tree it belongs
 * to as linked view models. The public constructor walks from the record's root through every node
 * in pre-order. It creates one view model per node and wires their parent and child references by
 * record key. Property setters write into the underlying record first, then recompute calculated
 * fields and raise change notification. NameGui and NameGuiWithCount are derived display strings
 * whose dependencies are declared by attributes. Count and EditedWhileFilterActive live only in
 * the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.DataModel;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace JALRINIX.Client.Modules.Common {
    public class ArchiveNodeVM : BackedViewModel<ArchiveNodePoco>, IIdentifyVM {
        
        /// <summary>
        /// Built once per type from the dependencies collected for ArchiveNodeVM, then attached to
        /// the PropertyChanged event of each instance that subscribes it in a constructor.
        /// </summary>
        private static readonly PropertyChangedEventHandler PropertyChangedHandler;

        private ArchiveNodeVM _Parent;
        private RekoLieferantConfigVM _RekoLieferantConfig;

        private ImmutableList<ArchiveNodeVM> _Children;

        /// <summary>
        /// View-model-only state: neither this nor _editedWhileFilterActive is written into the
        /// record.
        /// </summary>
        private int? _count;
        private bool _editedWhileFilterActive;

        static ArchiveNodeVM() {
            // Runs before any instance exists, so every instance shares the same handler object.
            PropertyChangedHandler = DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<ArchiveNodeVM>(DataDependencyTools.CollectDependencies<ArchiveNodeVM>());
        }

        public ArchiveNodeVM() : this(new ArchiveNodePoco()) {}

        public ArchiveNodeVM(ArchiveNodePoco poco) : base(poco) {
            // A key-only record skips tree building, recalculates and returns early, so it never
            // subscribes PropertyChangedHandler.
            if(!Poco.IsKeyOnly) {
                _RekoLieferantConfig = Poco.RekoLieferantConfig == null ? null : new RekoLieferantConfigVM(Poco.RekoLieferantConfig);

                var all          = ArchiveTreeModel.PreOrderList(ArchiveTreeModel.GetRoot(poco));
                // The given record maps to this instance so the caller receives a view model
                // already linked into the tree. Every other node uses the private constructor,
                // which does not rebuild the tree again. Records are matched by key, so two nodes
                // with equal keys make ToDictionary throw.
                var poco2Vm      = all.ToDictionary(p => p, p => ReferenceEquals(p, poco) ? this : new ArchiveNodeVM(p, true), ArchiveNodePoco.KeyEqComparer);
                foreach(var kvp in poco2Vm) {
                    // Fields are assigned directly, bypassing the Parent setter, so wiring neither
                    // writes back into the records nor raises change events.
                    kvp.Value._Parent   = kvp.Key.Parent == null ? null : poco2Vm[kvp.Key.Parent];
                    kvp.Value._Children = kvp.Key.Children.Select(c => poco2Vm[c]).ToImmutableList();
                    kvp.Value.UpdateCalcedFields();
                }
            } else {
                UpdateCalcedFields();
                return;
            }

            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// The bool only selects this overload. Parent and children are left for the caller to fill
        /// in.
        /// </summary>
        private ArchiveNodeVM(ArchiveNodePoco poco, bool unusedOverloadDistinction) : base(poco) {
            _RekoLieferantConfig = Poco.RekoLieferantConfig == null ? null : new RekoLieferantConfigVM(Poco.RekoLieferantConfig);

            PropertyChanged += PropertyChangedHandler;
        }

        public int Id {
            get => Poco.Id;
            // Each record-backed setter follows this order: compare, write to Poco, recalculate,
            // then notify. An unchanged value does nothing.
            set {
                if(!EqualityComparer<int>.Default.Equals(Poco.Id, value)) {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public ArchiveNodeVM Parent {
            get => _Parent;
            // Prism's SetProperty stores the value, runs the callback, then raises the change for
            // Parent. The callback keeps Poco.Parent in step with the view model.
            private set => SetProperty(ref _Parent, value, () => {
                Poco.Parent = _Parent?.Poco;
                UpdateCalcedFields();
            });
        }

        public string Name {
            get => Poco.Name;
            set {
                if(!EqualityComparer<string>.Default.Equals(Poco.Name, value)) {
                    Poco.Name = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public ArchiveNodeTyp Typ {
            get => Poco.Typ;
            set {
                if(!EqualityComparer<ArchiveNodeTyp>.Default.Equals(Poco.Typ, value)) {
                    Poco.Typ = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public ArchiveNodeAktivStatus AktivStatus {
            get => Poco.AktivStatus;
            set {
                if(!EqualityComparer<ArchiveNodeAktivStatus>.Default.Equals(Poco.AktivStatus, value)) {
                    Poco.AktivStatus = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public ArchiveNodeAktivStatus AktivStatusCoerced {
            get => Poco.AktivStatusCoerced;
            set {
                if(!EqualityComparer<ArchiveNodeAktivStatus>.Default.Equals(Poco.AktivStatusCoerced, value)) {
                    Poco.AktivStatusCoerced = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public RekoLieferantConfigVM RekoLieferantConfig {
            get => _RekoLieferantConfig;
            private set => SetProperty(ref _RekoLieferantConfig, value, () => {
                Poco.RekoLieferantConfig = _RekoLieferantConfig?.Poco;
                UpdateCalcedFields();
            });
        }

        public int SortIndexRelative {
            get => Poco.SortIndexRelative;
            set {
                if(!EqualityComparer<int>.Default.Equals(Poco.SortIndexRelative, value)) {
                    Poco.SortIndexRelative = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public int SortIndexGlobal {
            get => Poco.SortIndexGlobal;
            set {
                if(!EqualityComparer<int>.Default.Equals(Poco.SortIndexGlobal, value)) {
                    Poco.SortIndexGlobal = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public Guid? SystemGuid {
            get => Poco.SystemGuid;
            set {
                if(!EqualityComparer<Guid?>.Default.Equals(Poco.SystemGuid, value)) {
                    Poco.SystemGuid = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public ImmutableList<ArchiveNodeVM> Children => _Children;
        /// <summary>
        /// Replaces the child list and rebuilds Poco.Children from the children's records. The
        /// children's own Parent is not changed here.
        /// </summary>
        public void ChildrenSetUpdatePoco(ImmutableList<ArchiveNodeVM> value) {
            SetProperty(ref _Children, value, () => {
                Poco.Children = _Children.Select(x => x.Poco).ToImmutableList();
                UpdateCalcedFields();
            });
        }
        /// <summary>
        /// Replaces only the view model list. Poco.Children keeps its previous content.
        /// </summary>
        public void ChildrenSetOnlyVm(ImmutableList<ArchiveNodeVM> value) {
            SetProperty(ref _Children, value, () => {
                UpdateCalcedFields();
            });
        }

        public void ParentSet(ArchiveNodeVM value) {
            // Written first because the Parent setter skips its callback when the value is
            // unchanged. This way the record is updated even then.
            Poco.Parent = value?.Poco;
            Parent = value;
        }

        /// <summary>
        /// For example, Name "Lager" shows as "Lager" when the coerced status is Aktiv, and as
        /// "(Lager)" otherwise.
        /// </summary>
        [DataDependency(nameof(Name))][DataDependency(nameof(AktivStatusCoerced))]
        public string NameGui => AktivStatusCoerced == ArchiveNodeAktivStatus.Aktiv ? Name : $@"({Name})";

        /// <summary>
        /// A null or zero Count gives NameGui alone. A Count of 5 gives "Lager (5)", or "(Lager)
        /// (5)" when not active.
        /// </summary>
        [DataDependency(nameof(Name))][DataDependency(nameof(Count))][DataDependency(nameof(AktivStatusCoerced))]
        public String NameGuiWithCount => Count.GetValueOrDefault() == 0 ? NameGui : $@"{NameGui} ({Count.Value})";

        public int? Count {
            get => _count;
            set => SetProperty(ref _count, value);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance is never key-equal, then
        /// compares the records by key.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other) => other != null && other.GetType() == GetType() && (other as ArchiveNodeVM).Poco.EqualsKey(Poco);

        public bool EditedWhileFilterActive {
            get => _editedWhileFilterActive;
            set => SetProperty(ref _editedWhileFilterActive, value);
        }
    }
}
