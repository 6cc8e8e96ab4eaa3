/*
 * Edits a filter in a dialog. On load it deep-copies the applied filter, or the default when none
 * is applied, into a FilterVM. It then routes every property change of that FilterVM and of each
 * of its presets into one handler. That handler keeps only one preset selected, recalculates the
 * date range, and refreshes the Clear state and the unsaved-changes flag. Whenever Filter is
 * replaced, the handler must first be detached from the old instance and then attached to the new
 * one. Saving runs OnValidate's date checks and then writes Filter.Poco into the notification.
 */
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Poco;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Filter {
  public class FilterViewModel : EditWindowViewModel<FilterNotification>, INavigationAware {
    /// <summary>
    /// Both come from the notification. The default is the reset target and the baseline for
    /// ClearEnabled, and the applied filter is the baseline for unsaved changes; the applied filter
    /// may be null.
    /// </summary>
    private FilterPoco _filterDefault;
    private FilterPoco _filterApplied;

    private bool _hasUnsavedChanges;
    /// <summary>
    /// Set while Filter_PropertyChanged runs, because its own writes to the filter and presets
    /// raise PropertyChanged again and would otherwise re-enter the handler.
    /// </summary>
    private bool _isUpdating;

    private FilterVM _filter;
    private bool _clearEnabled;
    private bool _vonDatumError;
    private bool _bisDatumError;
    private bool _dateRangeEnabled;
    private bool _customFilter1Enabled;
    private bool _customFilter2Enabled;

    public ICommand ClearCommand { get; }
    public ICommand DateSelectorCommand { get; }

    public DialogInteractionRequest<DateSelectorNotification> DateSelectorViewRequest { get; private set; }

    public FilterViewModel() {
      this._filter = new FilterVM();

      ClearCommand = new AsyncDelegateCommand(ExecuteCLear, CanExecuteClear)
        .ObservesProperty(() => ClearEnabled);

      DateSelectorCommand = new AsyncDelegateCommand(ExecuteDateSelector, CanExecDateSelector)
        .ObservesProperty(() => DateRangeEnabled);

      DateSelectorViewRequest = new DialogInteractionRequest<DateSelectorNotification>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
    }

    private bool CanExecDateSelector() {
      return DateRangeEnabled;
    }

    private async Task ExecuteDateSelector() {
      // The dialog opens with the current range. A confirmed result is written back through the
      // Filter setters, so the handler sees a VonDatum/BisDatum change and clears every preset.
      var notification = new DateSelectorNotification(Filter.VonDatum, Filter.BisDatum, default(Infragistics.Windows.Editors.CalendarMode), null, null);
      var result = await DateSelectorViewRequest.Raise(notification);
      if (result.Confirmed) {
        Filter.VonDatum = result.SelectionFrom;
        Filter.BisDatum = result.SelectionTo;
      }
    }

    public FilterVM Filter {
      get { return _filter; }
      set {
        SetProperty(ref _filter, value);
      }
    }

    public bool ClearEnabled {
      get { return _clearEnabled; }
      set {
        SetProperty(ref _clearEnabled, value);
      }
    }

    public bool VonDatumError {
      get { return _vonDatumError; }
      set {
        SetProperty(ref _vonDatumError, value);
      }
    }

    public bool BisDatumError {
      get { return _bisDatumError; }
      set {
        SetProperty( ref _bisDatumError, value);
      }
    }

    public bool DateRangeEnabled {
      get { return _dateRangeEnabled; }
      set {
        SetProperty(ref _dateRangeEnabled, value);
      }
    }

    public bool CustomFilter1Enabled {
      get { return _customFilter1Enabled; }
      set {
        SetProperty(ref _customFilter1Enabled, value);
      }
    }

    public bool CustomFilter2Enabled {
      get { return _customFilter2Enabled; }
      set {
        SetProperty( ref _customFilter2Enabled, value);
      }
    }

    /// <summary>
    /// These read NotificationTyped, so they only have values once the notification is set.
    /// </summary>
    public string DateFilterDisabledText {
      get { return NotificationTyped.DateFilterDisabledText; }
    }

    public string CustomerFilter1Text {
      get { return NotificationTyped.CustomFilter1Text; }
    }

    public string CustomerFilter2Text {
      get { return NotificationTyped.CustomFilter2Text; }
    }

    protected override void OnInitialize() {
      base.OnInitialize();
    }

    protected override void OnLoadContent(bool initialLoad) {
      base.OnLoadContent(initialLoad);

      this.ExitBehavior = QUAVABEX.UI.Base.ViewModels.ExitBehavior.ExitOnClose;
      this.ParentExitBehavior = QUAVABEX.UI.Base.ViewModels.ExitBehavior.ExitOnClose;

      this._filterDefault = NotificationTyped.FilterDefault;
      this._filterApplied = NotificationTyped.FilterApplied;
      this.CustomFilter1Enabled = NotificationTyped.CustomFilter1Enabled;
      this.CustomFilter2Enabled = NotificationTyped.CustomFilter2Enabled;

      // The deep copy lets edits change only this dialog's copy and not the caller's applied or
      // default filter.
      this.Filter = new FilterVM(QUAVABEX.DataModel.CopyableTrait.CopyDeep(_filterApplied ?? _filterDefault));
      DateRangeEnabled = !this.Filter.DateFilterDisabledIsChecked;

      // With nothing applied, ClearEnabled keeps its current value, which starts as false.
      if (_filterApplied != null) {
        ClearEnabled = !_filterApplied.EqualsFull(_filterDefault);
      }

      // A stored preset is recalculated against today, so relative ranges don't keep stale dates.
      // This runs before subscribing, so the date writes don't clear the preset.
      if ( this.Filter.GetSelectedPreset() != null) {
        UpdateDate();
      }

      SubscribePropertyChanged();
    }

    protected override void OnUnloadContent() {
      base.OnUnloadContent();
      UnsubscribePropertyChanged();
    }

    /// <summary>
    /// An empty range, with both dates null, passes. If exactly one date is set, only the missing
    /// side is flagged: for example, Von set and Bis null gives BisDatumError true. If Von is later
    /// than Bis, both sides are flagged.
    /// </summary>
    protected override async Task<ValidationError> OnValidate() {
      VonDatumError = false;
      BisDatumError = false;

      bool error = false;
      if (Filter.VonDatum.HasValue != Filter.BisDatum.HasValue) {
        VonDatumError = !Filter.VonDatum.HasValue;
        BisDatumError = !VonDatumError;
        error = true;
      }
      else if (Filter.VonDatum > Filter.BisDatum) {
        VonDatumError = true;
        BisDatumError = true;
        error = true;
      }

      if (error) {
        return new ValidationError("Korrektes Datum eingeben!", "Obleza Digital");
      }
      return null;
    }

    protected override void OnSave() {
      NotificationTyped.Confirmed = true;
      NotificationTyped.Result = Filter.Poco;
    }

    /// <summary>
    /// Returning true means saving is always treated as required, whatever _hasUnsavedChanges
    /// holds.
    /// </summary>
    protected override bool IsSaveRequiredImpl() {
      return true;
    }

    protected override void OnCancel() {
      _hasUnsavedChanges = false;
    }

    /// <summary>
    /// The handler is detached around the swap so the old instance stops reporting. Because the
    /// handler does not run for the new instance, DateRangeEnabled and the error flags are reset
    /// here by hand.
    /// </summary>
    private async Task ExecuteCLear() {
      UnsubscribePropertyChanged();
      Filter = new FilterVM(QUAVABEX.DataModel.CopyableTrait.CopyDeep(_filterDefault));
      SubscribePropertyChanged();
      DateRangeEnabled = !Filter.DateFilterDisabledIsChecked;
      VonDatumError = false;
      BisDatumError = false;
      _hasUnsavedChanges = true;
      ClearEnabled = false;
    }

    private bool CanExecuteClear() {
      return ClearEnabled;
    }

    private void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (_isUpdating) {
        return;
      }
      _isUpdating = true;
      
      // A BisDatum at midnight of day D becomes D 23:59:59, so the end date covers the whole day.
      // This check runs on every change, and the write does not re-trigger because _isUpdating is
      // already set.
      if (Filter.BisDatum.HasValue) {
        if (Filter.BisDatum.Value.TimeOfDay == new TimeSpan()) {
          Filter.BisDatum = Filter.BisDatum.Value.AddDays(1).AddSeconds(-1);
        }
      }

      DateRangeEnabled = !Filter.DateFilterDisabledIsChecked;

      if (sender is FilterVM vm) {
        switch (e.PropertyName) {
          case nameof(vm.DateFilterDisabledIsChecked):
            // Re-enabling the date filter selects a one-month preset that includes the current
            // month. Preset events are suppressed by _isUpdating, so UpdateDate must be called
            // explicitly here.
            if (DateRangeEnabled) {
              Filter.Monate.IsChecked = true;
              Filter.Monate.Period = 1;
              Filter.Monate.InklusivAktuellem = true;
              UpdateDate();
            }
            else {
              // Disabling the date filter rebuilds the filter from the default and keeps only the
              // two custom filter flags.
              var customFilter1Checked = Filter.CustomFilter1IsChecked;
              var customFilter2Checked = Filter.CustomFilter2IsChecked;

              // Create a completely new instance to make sure that all other settings revert to defaults
              UnsubscribePropertyChanged();
              Filter = new FilterVM(QUAVABEX.DataModel.CopyableTrait.CopyDeep(_filterDefault));
              SubscribePropertyChanged();

              Filter.CustomFilter1IsChecked = customFilter1Checked;
              Filter.CustomFilter2IsChecked = customFilter2Checked;
            }
            break;
          case nameof(vm.VonDatum):
          case nameof(vm.BisDatum):
            // A manually entered date no longer matches any preset, so passing null clears all of
            // them and leaves the dates as typed.
            UpdateFilters(null);
            break;
          default:
            // Other properties don't have impact
            break;
        }
      }
      else if (sender is FilterPresetVM preset) {
        switch (e.PropertyName) {
          // Only checking a preset reacts; unchecking one is ignored.
          case nameof(preset.IsChecked) when preset.IsChecked:
            preset.IsFocused = true;
            UpdateFilters(preset);
            break;
          // Editing a period also selects that preset, and a value of zero or below is clamped to
          // 1, for example 0 becomes 1.
          case nameof(preset.Period):
            preset.IsChecked = true;
            if (preset.Period <= 0) {
              preset.Period = 1;
            }
            UpdateFilters(preset);
            break;
          case nameof(preset.InklusivAktuellem):
            if (!preset.IsChecked) {
              preset.IsChecked = true;
              preset.IsFocused = true;
            }
            UpdateFilters(preset);
            break;
          default:
            break;
        }
      }

      // Unsaved changes are measured against the applied filter, while Clear is offered whenever
      // the filter differs from the default.
      _hasUnsavedChanges = !Filter.Poco.EqualsFull(_filterApplied);
      ClearEnabled = !Filter.Poco.EqualsDefault(_filterDefault);
      _isUpdating = false;
    }

    /// <summary>
    /// Clears every preset except selectedPreset and carries their settings over to it. The first
    /// non-null period found in GetAllPresets order is kept, and InklusivAktuellem is OR-ed across
    /// the other presets. For example, if another preset had Period 3 with InklusivAktuellem true,
    /// a newly checked preset with no period gets 3 and true. A selected preset with no period
    /// anywhere gets 1.
    /// </summary>
    private void UpdateFilters(FilterPresetVM selectedPreset) {
      bool inklusivAktuellem = false;
      int? period = null;

      foreach (var preset in Filter.GetAllPresets()) {
        if (preset != selectedPreset) {
          inklusivAktuellem |= preset.InklusivAktuellem;
          period ??= preset.Period;
          preset.InklusivAktuellem = false;
          preset.IsChecked = false;
          preset.Period = null;
          preset.IsFocused = false;
        }
      }
      if (selectedPreset != null) {
        selectedPreset.Period = selectedPreset.Period ?? period ?? 1;
        selectedPreset.InklusivAktuellem |= inklusivAktuellem;
        UpdateDate();
      }
    }

    /// <summary>
    /// Callers run this while _isUpdating is set or before subscribing. Otherwise the date writes
    /// would reach the handler as manual edits and clear the preset.
    /// </summary>
    private void UpdateDate() {
      (Filter.VonDatum, Filter.BisDatum) = Filter.Poco.GetDateRange();
    }

    /// <summary>
    /// One handler serves the filter and all its presets and tells them apart by sender. Each call
    /// must be paired with UnsubscribePropertyChanged on the same instance before Filter is
    /// replaced.
    /// </summary>
    private void SubscribePropertyChanged() {
      Filter.PropertyChanged += Filter_PropertyChanged;
      foreach (var preset in Filter.GetAllPresets()) {
        preset.PropertyChanged += Filter_PropertyChanged;
      }
    }

    private void UnsubscribePropertyChanged() {
      Filter.PropertyChanged -= Filter_PropertyChanged;
      foreach (var preset in Filter.GetAllPresets()) {
        preset.PropertyChanged -= Filter_PropertyChanged;
      }
    }
  }
}
