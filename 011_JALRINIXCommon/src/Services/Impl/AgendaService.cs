/*
 * Reads, saves and deletes agenda entries through IAgendaDao. IBelegDao and IDokumentDao remove
 * the records attached to an entry, and IEvidenzService, ILoginService and IEinstellungenService
 * supply summary texts, users and the WawiTyp. The read methods can fill the derived
 * Systembemerkung fields through SetSystembemerkung, which changes the returned objects in memory
 * only. CreateUpdateAgendaEintrag picks insert or update by Id. HandlePushErpNotSupported turns a
 * push capability other than Supported into an error text and status flags for each agenda, then
 * writes the whole batch back in one update.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services.Impl
{
    public class AgendaService : IAgendaService
	{
		private readonly ILogger _logger;
		private readonly IAgendaDao _agendaDao;
		private readonly ITransactionManagerSingleDS _txManager;
		private readonly ILoginService _loginService;
		private readonly IEvidenzService _evidenzService;
		private readonly IDokumentDao _dokumentDao;
		private readonly IBelegDao _belegDao;
		private readonly IEinstellungenService _einstellungenService;

		public AgendaService(
			ILogger logger,
			IAgendaDao agendaDao,
			IUserDao userdao,
			ITransactionManagerSingleDS txManager,
			ILoginService loginService,
			IEvidenzService evidenzService,
			IDokumentDao dokumentDao,
			IBelegDao belegDao,
			IEinstellungenService einstellungenService
		)
		{
			// Each stored dependency is required, and a null one throws ArgumentNullException
			// naming that parameter.
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
			_txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
			_loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
			_evidenzService = evidenzService ?? throw new ArgumentNullException(nameof(evidenzService));
			_dokumentDao = dokumentDao ?? throw new ArgumentNullException(nameof(dokumentDao));
			_belegDao = belegDao ?? throw new ArgumentNullException(nameof(belegDao));
			_einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
		}

		public void SetSystembemerkung(AgendaPoco agendaPoco)
		{
			StringBuilder sb = new StringBuilder();

			// Art decides which fields are written. Art values not listed below leave both fields
			// unchanged.
			switch (agendaPoco.Art)
			{
				case AgendaArt.Manuell:
				case AgendaArt.RueckstandAbsageSAP:
				case AgendaArt.RueckstandAnpassenERP:
				case AgendaArt.FibuExport:
				case AgendaArt.AktionenBestellen:
				case AgendaArt.AktionenBestellenGesamtBestellung:
				case AgendaArt.RueckstandBestellenGesamtBestellung:
					// keine systembemerkung vorhanden
					sb.AppendLine(agendaPoco.Aufgabe);
					sb.AppendLine(agendaPoco.Bemerkung);
					agendaPoco.Systembemerkung = sb.ToString();
					return;

				case AgendaArt.RetoureGutschreiben:
					sb.AppendLine(agendaPoco.Aufgabe);
					sb.AppendLine(agendaPoco.Bemerkung);
					agendaPoco.Systembemerkung = sb.ToString();
					// This branch alone copies the same text into SystembemerkungFK.
					agendaPoco.SystembemerkungFK = sb.ToString();
					return;
					
				//"Nachlieferung", "Gutschrift", "Lastschrift", "Retoure" und "Zuordnung"
				case AgendaArt.RetoureAnlegen:
				case AgendaArt.Nachlieferung:
				case AgendaArt.Gutschrift:
				case AgendaArt.Lastschrift:
				case AgendaArt.Retoure:
					// Without ZuEvidenz both fields keep their current values. Otherwise the
					// evidence service builds them, with false for Systembemerkung and true for
					// SystembemerkungFK.
					if (agendaPoco.ZuEvidenz != null)
					{
						agendaPoco.Systembemerkung = _evidenzService.GetTextualSummary(agendaPoco, false);
						agendaPoco.SystembemerkungFK = _evidenzService.GetTextualSummary(agendaPoco, true);
					} 
					return;

				default:
					break;
			}

		}
		public ICollection<AgendaPoco> FindAgendaEintraege(bool? freigegeben = default, DateTime? von = default, DateTime? bis = default, bool setSystembemerkung = true)
		{
			// The three filters go to the DAO unchanged.
			ICollection<AgendaPoco> agendaEintraege = _agendaDao.FindAgendaEintraege(freigegeben, von, bis);
			
			if (setSystembemerkung)
			{
				// Only entries whose Systembemerkung is still null are filled, so text that is
				// already set is kept. An entry that SetSystembemerkung leaves null is processed
				// again on every call.
				foreach(AgendaPoco entry in agendaEintraege.Where(ag => ag.Systembemerkung is null))
				{
					SetSystembemerkung(entry);
				}
			}
			
			return agendaEintraege;
		}

		private bool IsEmptyAgendaEintrag(AgendaPoco poco)
		{
			// Id 0 and negative Ids both count as not yet stored.
			return poco.Id <= 0;
		}

		private void CreateUpdateAgenda(AgendaPoco poco)
		{
			if (IsEmptyAgendaEintrag(poco))
			{
				// Only Id 0 is inserted, and it gets the current time as Datum first. A negative
				// Id, such as -1, is neither inserted nor updated.
				if (poco.Id == 0)
				{
					poco.Datum = DateTime.Now;
					_agendaDao.Insert(poco);
				}
			}
			else
			{
				_agendaDao.Update(poco);
			}
		}

		public void CreateUpdateAgendaEintrag(AgendaPoco poco)
		{
			if (poco != null)
			{
				// The creator is filled in only for new entries that have none, so an AngelegtVon
				// set by the caller is kept.
				if (poco.Id == 0 && poco.AngelegtVon == null)
				{
					poco.AngelegtVon = _loginService.LoggedInUser;
				}

				CreateUpdateAgenda(poco);
			}
		}

		/// <summary>
		/// A null poco is ignored. Otherwise the entry is deleted bottom-up: first every document
		/// of every Beleg on the entry, then those Belege, then the entry itself. Empty lists are
		/// still passed to the Delete calls.
		/// </summary>
		public void DeleteAgendaEintrag(AgendaPoco poco)
		{

			if (poco != null)
			{
				List<DokumentPoco> belegDokumente = new List<DokumentPoco>();
				List<BelegPoco> belegeFromAgenda = new List<BelegPoco>();

				// Zugehörige Dokumente löschen der Belege löschen und dann den Belege selbst
				belegeFromAgenda = _belegDao.FindByFKeyAgenda(poco, false).ToList();
				foreach(BelegPoco b in belegeFromAgenda)
				{
					belegDokumente.AddRange(_dokumentDao.FindByFKeyBeleg(b, false));
				}
				_dokumentDao.Delete(belegDokumente);

				// Belege am Agendaeintrag löschen
				_belegDao.Delete(belegeFromAgenda);

				_agendaDao.Delete(poco);
			}
		}

		public AgendaPoco FindOneByKey(AgendaPoco poco)
		{
			if (poco != null)
			{
				// A null poco returns null without a DAO call.
				return _agendaDao.FindOneByKey(poco);
			}
			return null;
		}

		public AgendaPoco FindOneByKeyEager(AgendaPoco poco, bool setSystembemerkung=true)
		{
			if (poco != null)
			{
				// This uses FindAgendaEintrag rather than FindOneByKey. Unlike
				// FindAgendaEintraege, it rebuilds Systembemerkung even when a value is already
				// set.
				AgendaPoco result = _agendaDao.FindAgendaEintrag(poco);

				if (setSystembemerkung)
				{
					SetSystembemerkung(result);
				}

				return result;
			}
			return null;
		}

		#region Standard push() error calls

		/// <summary>
		/// Setzt für alle übergebenen Agenden je nach Push-Support-Wert
		/// Fehlermeldung und Status und schreibt sie in die Datenbank.
		/// <para>
		///      Der Push-Support-Wert „Supported“
		///      ist ausgenommen und löst stattdessen eine Exception aus.
		/// </para>
		/// </summary>
		/// <param name="dbAgendas">Die zu aktualisierenden Agenden.</param>
		/// <param name="retPushCap">Der vom Export gemeldete Push-Support-Wert.</param>
		/// <exception cref="ArgumentException">Wenn <paramref name="retPushCap"/> Supported ist.</exception>
		public void HandlePushErpNotSupported(
			ImmutableList<AgendaPoco> dbAgendas,
			SyncActionSupportEnum retPushCap
		)
		{
			// Supported is rejected before any agenda is changed.
			if (retPushCap == SyncActionSupportEnum.Supported)
				throw new ArgumentException("HandlePushNotSupported kann nicht mit dem Wert Supported aufgerufen werden.", nameof(retPushCap));

			foreach (AgendaPoco agenda in dbAgendas)
			{
				// The capability is sorted into groups by IsUnavailable and IsNoNotPossible. In
				// the unavailable branches only Fehlermeldung is set, and Status stays unchanged.
				if (retPushCap.IsUnavailable())
				{
					if (retPushCap == SyncActionSupportEnum.NightModeActive)
						agenda.Fehlermeldung =
						    $"Momentan ist der Export nicht möglich, da der Nachtmodus aktiv ist.";
					else if (retPushCap == SyncActionSupportEnum.ERPIncorrectlyConfigured)
						agenda.Fehlermeldung =
						       (
							        $"Der Export ist nicht möglich, da Obleza Digital nicht korrekt konfiguriert ist.\n"
						        +   $"Bitte überprüfen Sie Ihre Einstellungen und wenden Sie sich ggf. an Ihre Bridalin-Kundenbetreuer*in."
						       );
					else
					{
						LoggerHelper.LogUnhandledValue(_logger, retPushCap);
						agenda.Fehlermeldung =
						        $"Der Export ist derzeit nicht möglich. Sollte dieser Fehler wiederholt auftreten, "
						    +   $"wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}
				}
				else if (retPushCap.IsNoNotPossible())
				{
					if (retPushCap == SyncActionSupportEnum.NoNotInThisErpType)
					{
						// The warning is logged only while the first element is handled, so a
						// batch produces it once.
						if (agenda == dbAgendas.First())
						{
							_logger.LogWarning(
								"Der Export wurde versucht durchzuführen aber " +
								"GetVersionedCapsErp meldet, dass NoNotInThisErpType ist. " +
								"Das deutet auf einen Fehler beim Anlegen/Ändern der Agenda " +
								"oder bei den Fallback-Capabilities hin."
							);
						}
						// Settings are read again for each agenda. Both status flags are set, one
						// on top of the other.
						agenda.Fehlermeldung = $"Der Export nach {_einstellungenService.GetEinstellungen().WawiTyp} wird nicht unterstützt.";
						agenda.Status = agenda.Status
							.ChangeToCannotExecuteAction()
							.ChangeToCannotGenerallyExecuteAction();
					}
					else if (retPushCap == SyncActionSupportEnum.ErpServerVersionTooOld)
					{
						// Only the message is set, and Status stays unchanged.
						WawiTyp wawiTyp = _einstellungenService.GetEinstellungen().WawiTyp;
						agenda.Fehlermeldung = $"Der Export ist nicht möglich, da Ihre Version von {wawiTyp} zu alt ist. " +
							$"Wenden Sie sich ggf. an Ihre Bridalin-Kundenbetreuer*in";
					} else if (retPushCap == SyncActionSupportEnum.ErpNoSaveData) // closeNoSave
					{
						// This closes the agenda and marks it deleted without writing a
						// Fehlermeldung. ErledigtAm copies the agenda's own Datum, not the current
						// time.
						agenda.Status = agenda.Status.ChangeToClosed().ChangeToDeleted();
						agenda.ErledigtVon = _loginService.GetWawiUser();
						agenda.ErledigtAm = agenda.Datum;
                    }
					else
					{
						LoggerHelper.LogUnhandledValue(_logger, retPushCap);
						agenda.Fehlermeldung = $"Der Export ist nicht möglich, bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
						agenda.Status = agenda.Status
							.ChangeToCannotExecuteAction()
							.ChangeToCannotGenerallyExecuteAction();
					}
				}
				else
				{
					// Any value outside both groups is logged and gets the generic message and the
					// same two status flags.
					LoggerHelper.LogUnhandledValue(_logger, retPushCap);
					agenda.Fehlermeldung =
					    $"Der Export ist nicht möglich, bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.";
					agenda.Status = agenda.Status
						.ChangeToCannotExecuteAction()
						.ChangeToCannotGenerallyExecuteAction();
				}

			}
			
			// All changes are saved in one DAO call after the loop, so an exception inside the
			// loop saves none of them. An empty list reaches this call without any changes.
			_agendaDao.Update(dbAgendas);
		}
		#endregion // Standard push() error calls
	}
}
