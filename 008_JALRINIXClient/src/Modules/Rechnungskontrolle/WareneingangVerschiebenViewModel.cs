/*
 * View model for a dialog that moves a goods-receipt quantity from one Alphaschein position to
 * another position, places it beneath one, or detaches it. On load it takes the source, target and
 * proposal flag from the notification and subscribes to the position-selection event, and that
 * event then drives the target. Each change to a mode, the target or the quantity recomputes the
 * target's validity flags and calls the service in preview mode to rebuild the shown result.
 * Saving makes the same service call with the preview argument false, once OnValidate has passed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using Prism.Regions;
using ValidationError = QUAVABEX.UI.Base.ViewModels.ValidationError;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
  public class WareneingangVerschiebenViewModel : EditWindowViewModel<WareneingangVerschiebenNotification>, INavigationAware
  {
    private readonly IAlphascheinService _alphascheinService;
    private readonly ILogger _logger;

    /// <summary>
    /// Remembers whether stacking or merging was the last combined mode chosen, so the ZuPosition
    /// setter can restore that mode when a target is picked again after detaching.
    /// </summary>
    private bool _untereinanderStellenWasChecked;
    /// <summary>
    /// Last non-null target, republished when switching from detaching back to a combined mode,
    /// because detaching clears the target.
    /// </summary>
    private AlphascheinPositionVM _lastPos;
    /// <summary>
    /// Stays false until OnLoadContent has set every input, because the setters it calls also call
    /// UpdateVorschlag, which returns early while this is false.
    /// </summary>
    private bool _loaded;

    public WareneingangVerschiebenViewModel(IAlphascheinService alphascheinService, ILogger logger)
    {
      _alphascheinService = alphascheinService;
      _logger = logger;
    }

    protected override void OnLoadContent(bool initialLoad)
    {
      base.OnLoadContent(initialLoad);

      ExitBehavior = ExitBehavior.Close;
      ParentExitBehavior = ExitBehavior.Close;
      Positionen = new ObservableCollection<AlphascheinVM>();
      SelectedPositionen = new object[0];

      // The default quantity is the open difference if it is positive, otherwise the matched
      // quantity. For example, Diff 3 and Matches 10 gives 3; Diff 0 and Matches 10 gives 10.
      // VonPosition is set first, so the Menge setter caps the quantity at the matched quantity.
      int? diffMenge = (int?)NotificationTyped.VonPosition.Diff_Menge;
      int? matchesMenge = (int?)NotificationTyped.VonPosition.Matches_Menge;
      VonPosition = NotificationTyped.VonPosition;
      Menge = diffMenge > 0 ? diffMenge : matchesMenge;
      ZuPosition = NotificationTyped.ZuPosition;
      // Set after ZuPosition because the ZuPosition setter clears IstVorschlag whenever a target
      // is set.
      IstVorschlag = NotificationTyped.IstVorschlag;
      // Detaching is offered only when the source header is not a goods-receipt journal, and
      // OnValidate rejects detaching otherwise.
      IsHerausloesenEnabled = NotificationTyped.VonPosition.KopfFull.Typ != AlphascheinTyp.WARENEINGANGSJOURNAL;

      // Paired with the Unsubscribe in OnUnloadContent.
      EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Subscribe(SelectedPositionChanged);

      // The first preview is built here, once, with all inputs already set.
      _loaded = true;
      UpdateVorschlag();

      // While no mode was checked, UpdatePositionValid applied the header-level release check.
      // Setting merge here switches it to the position-level release and evidence checks and
      // rebuilds the preview.
      IsZusammenfuehrenChecked = true;
    }

    protected override void OnUnloadContent()
    {
      base.OnUnloadContent();

      EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Unsubscribe(SelectedPositionChanged);
    }

    #region events and binding properties

    /// <summary>
    /// Handles every selection, including the null and _lastPos values that this class publishes
    /// itself, and routes them through the ZuPosition setter.
    /// </summary>
    private void SelectedPositionChanged(AlphascheinPositionVM pos)
    {
      ZuPosition = pos;
    }

    public ObservableCollection<AlphascheinVM> Positionen
    {
      get { return _positionen; }
      set { SetProperty(ref _positionen, value); }
    }
    private ObservableCollection<AlphascheinVM> _positionen;

    public object[] SelectedPositionen
    {
      get { return _selectedPositionen; }
      set { SetProperty(ref _selectedPositionen, value); }
    }
    private object[] _selectedPositionen;

    public object ActivePosition
    {
      get { return _activePosition; }
      set { SetProperty(ref _activePosition, value); }
    }
    private object _activePosition;

    public AlphascheinPositionVM VonPosition
    {
      get { return _vonPosition; }
      private set { SetProperty(ref _vonPosition, value); }
    }
    private AlphascheinPositionVM _vonPosition;

    public AlphascheinPositionVM ZuPosition
    {
      get { return _zuPosition; }
      // A null target only disables the target and rebuilds the preview, and _lastPos keeps the
      // previous one. A non-null target is remembered and ends detaching by checking the last
      // combined mode again. It also refreshes the flags and clears the proposal flag.
      private set
      {
        if (SetProperty(ref _zuPosition, value))
        {
          IsZielpositionEnabled = _zuPosition != null;

          if (IsZielpositionEnabled)
          {
            _lastPos = _zuPosition;

            if (IsHerausloesenChecked)
            {
              if (_untereinanderStellenWasChecked)
                IsUntereinanderStellenChecked = true;
              else
                IsZusammenfuehrenChecked = true;
            }

            UpdatePositionValid();
            // Only ALPHASCHEIN and ERP match types count as real positions; any other type fails
            // validation as not being a delivery-note position.
            IstEchtePosition = _zuPosition.MatchTyp == AlphascheinPositionMatchTyp.ALPHASCHEIN ||
              _zuPosition.MatchTyp == AlphascheinPositionMatchTyp.ERP;
            IstVorschlag = false;
          }

          UpdateVorschlag();
        }
      }
    }
    private AlphascheinPositionVM _zuPosition;

    /// <summary>
    /// Merging and stacking check the target position's own release date and evidences. Detaching,
    /// or no mode, checks only the release date of the target's header and ignores evidences. A
    /// null target leaves the flags unchanged.
    /// </summary>
    private void UpdatePositionValid()
    {
      if (_zuPosition == null)
        return;

      if (IsZusammenfuehrenChecked || IsUntereinanderStellenChecked)
      {
        IstFreigegeben = _zuPosition.FreigegebenAm != null;
        HatEvidenz = _zuPosition.HatErledigteEvidenzen || _zuPosition.HatUnerledigteEvidenzen;
      }
      else
      {
        IstFreigegeben = _zuPosition.Kopf.FreigegebenAm != null;
        HatEvidenz = false;
      }
    }

    public bool IstVorschlag
    {
      get { return _istVorschlag; }
      set { SetProperty(ref _istVorschlag, value); }
    }
    private bool _istVorschlag;

    public bool IstFreigegeben
    {
      get { return _istFreigegeben; }
      set { SetProperty(ref _istFreigegeben, value); }
    }
    private bool _istFreigegeben;

    public bool HatEvidenz
    {
      get { return _hatEvidenz; }
      set { SetProperty(ref _hatEvidenz, value); }
    }
    private bool _hatEvidenz;

    public bool IstEchtePosition
    {
      get { return _istEchtePosition; }
      set { SetProperty(ref _istEchtePosition, value); }
    }
    private bool _istEchtePosition;

    public bool IsHerausloesenChecked
    {
      get { return _isHerausloesenChecked; }
      set
      {
        if (SetProperty(ref _isHerausloesenChecked, value))
        {
          // The published null reaches SelectedPositionChanged and clears ZuPosition, so the
          // detach preview runs without a target.
          if (_isHerausloesenChecked)
            EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Publish(null);

          UpdatePositionValid();
          UpdateVorschlag();
        }
      }
    }
    private bool _isHerausloesenChecked;

    public bool IsZusammenfuehrenChecked
    {
      get { return _isZusammenfuehrenChecked; }
      set
      {
        if (SetProperty(ref _isZusammenfuehrenChecked, value))
        {
          // Unchecking triggers no further work; only checking resets the stacking memory and
          // refreshes the target.
          if (_isZusammenfuehrenChecked)
          {
            _untereinanderStellenWasChecked = false;

            // Restores the target that detaching cleared.
            if (ZuPosition == null && _lastPos != null)
              EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Publish(_lastPos);

            UpdatePositionValid();
            UpdateVorschlag();
          }
        }
      }
    }
    private bool _isZusammenfuehrenChecked;

    public bool IsUntereinanderStellenChecked
    {
      get { return _isUntereinanderStellenChecked; }
      set
      {
        if (SetProperty(ref _isUntereinanderStellenChecked, value))
        {
          if (_isUntereinanderStellenChecked)
          {
            _untereinanderStellenWasChecked = true;

            if (ZuPosition == null && _lastPos != null)
              EventAggregator.GetEvent<SelectedPositionChangedEvent<AlphascheinPositionVM>>().Publish(_lastPos);

            UpdatePositionValid();
            UpdateVorschlag();
          }
        }
      }
    }
    private bool _isUntereinanderStellenChecked;

    public bool IsZielpositionEnabled
    {
      get { return _isZielpositionEnabled; }
      set { SetProperty(ref _isZielpositionEnabled, value); }
    }
    private bool _isZielpositionEnabled;

    public bool IsVorschauEnabled
    {
      get { return _isVorschauEnabled; }
      set { SetProperty(ref _isVorschauEnabled, value); }
    }
    private bool _isVorschauEnabled;

    public bool IsHerausloesenEnabled
    {
      get { return _isHerausloesenEnabled; }
      set { SetProperty(ref _isHerausloesenEnabled, value); }
    }
    private bool _isHerausloesenEnabled;

    public int? Menge
    {
      get { return _menge; }
      // A null value is ignored and the old quantity stays. Values of zero or less become 1, and
      // values above the source's matched quantity are capped at its integer truncation. For
      // example, with Matches 5.7, 0 becomes 1, 8 becomes 5 and 3 stays 3. With no VonPosition the
      // comparison is false and nothing is capped.
      set
      {
        if (value == null)
          return;

        if (value <= 0)
          value = 1;

        decimal? matchesMenge = VonPosition?.Matches_Menge;

        if (value > matchesMenge)
          value = (int?)VonPosition.Matches_Menge;

        if (SetProperty(ref _menge, value))
          UpdateVorschlag();
      }
    }
    private int? _menge;

    #endregion

    #region IEditWindowViewModel implementation

    /// <summary>
    /// Checks are made in order and the first failing message is returned, with null meaning valid.
    /// Detaching skips all target checks. The other modes need a target that is not released, has
    /// no evidence and is a real position.
    /// </summary>
    protected override async Task<ValidationError> OnValidate()
    {
      if (IsHerausloesenChecked && !IsHerausloesenEnabled)
        return new ValidationError("Der aktuelle Wareneingang ist bereits freigestellt.", "Obleza Digital");

      if (IsHerausloesenChecked)
        return null;

      if (ZuPosition == null)
        return new ValidationError("Wählen Sie eine Zielposition aus.", "Obleza Digital");

      if (IstFreigegeben)
        return new ValidationError(
          "Das Verschieben des Wareneinganges ist nicht möglich,\nda die Zielposition bereits freigegeben ist.", "Obleza Digital");

      if (HatEvidenz)
        return new ValidationError(
          "Das Verschieben des Wareneinganges ist nicht möglich,\nda die Zielposition eine Evidenz hat.", "Obleza Digital");

      if (!IstEchtePosition)
        return new ValidationError(
          "Das Verschieben des Wareneinganges ist nicht möglich,\nda die Zielposition keine Lieferscheinposition ist.", "Obleza Digital");

      return null;
    }

    protected override void OnSave()
    {
      try
      {
        // For detaching the target is null, and for stacking it falls back to the source when no
        // target is set. Any exception is wrapped in a message for the user, with the original
        // kept as the inner exception.
        _alphascheinService.VerschiebeWareneingang(VonPosition.Poco,
          IsHerausloesenChecked ? null : IsUntereinanderStellenChecked ? ZuPosition?.Poco ?? VonPosition?.Poco : ZuPosition?.Poco,
          (int)Menge, IsUntereinanderStellenChecked, false);
      }
      catch (Exception ex)
      {
        throw new Exception("Beim Verschieben des Wareneingangs ist ein Fehler aufgetreten." +
                            "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", ex);
      }
    }

    protected override bool IsSaveRequiredImpl()
    {
      // Always reports that saving is needed.
      return true;
    }

    protected override void OnCancel()
    {
    }

    #endregion

    /// <summary>
    /// The preview is built only when detaching, or when a target passes every flag check;
    /// otherwise, or after a caught error, an empty preview and an empty selection are shown. The
    /// stacking argument needs both the checkbox and the stacking memory to be set. Exceptions
    /// other than InvalidOperationException propagate.
    /// </summary>
    private void UpdateVorschlag()
    {
      if (!_loaded)
        return;

      ObservableCollection<AlphascheinVM> vorschlag = new ObservableCollection<AlphascheinVM>();
      object activePosition = null;
      IsVorschauEnabled = IsHerausloesenChecked || (ZuPosition != null && !IstFreigegeben && !HatEvidenz && IstEchtePosition);

      if (IsVorschauEnabled)
      {
        try
        {
          List<AlphascheinPositionPoco> neuePositionen = _alphascheinService.VerschiebeWareneingang(
            VonPosition.Poco, IsHerausloesenChecked ? null : ZuPosition.Poco, (int)Menge,
            IsUntereinanderStellenChecked && _untereinanderStellenWasChecked, true);

          if (IsHerausloesenChecked)
          {
            // Detaching gives each returned position its own head, holding only that position.
            foreach (AlphascheinPositionPoco pos in neuePositionen)
            {
              AlphascheinPoco head = pos.Kopf;
              head.AlphascheinPositionen = new List<AlphascheinPositionPoco> { pos };
              // The position's head is replaced by a stub carrying only the Id, so the head and
              // the position do not reference each other in full.
              pos.Kopf = new AlphascheinPoco { Id = head.Id };
              vorschlag.Add(new AlphascheinVM(head));
            }
          }
          else
          {
            // First() throws InvalidOperationException on an empty result, which the catch below
            // handles.
            AlphascheinPoco head = neuePositionen.First().Kopf;
            head.AlphascheinPositionen = new List<AlphascheinPositionPoco>();

            // Merging and stacking put all returned positions under the head of the first one.
            foreach (AlphascheinPositionPoco pos in neuePositionen)
            {
              pos.Kopf = new AlphascheinPoco { Id = head.Id };
              head.AlphascheinPositionen.Add(pos);
            }

            vorschlag.Add(new AlphascheinVM(head));
            // The first position of the merged head becomes the active and selected position of
            // the preview.
            activePosition = vorschlag.Last().AlphascheinPositionen.First();
          }
        }
        catch (InvalidOperationException ex)
        {
          _logger.LogError(ex, "Fehler beim Generieren der Vorschau in WE-verschieben.");
          this.ShowMessageBox("Bei der Berechnung der Vorschau ist ein Fehler aufgetreten." +
                              "\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
            MessageType.Error, "Obleza Digital");
        }
      }

      Positionen = vorschlag;
      ActivePosition = activePosition;
      SelectedPositionen = activePosition != null ? new[] { activePosition } : new object[0];
    }
  }
}
