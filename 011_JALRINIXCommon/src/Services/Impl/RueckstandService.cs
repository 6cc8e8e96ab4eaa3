/*
 * Runs Rueckstand sessions per RekoLieferant. StartNewWithFreshData checks ERP capability, inserts
 * a session, triggers a sync and adds placeholder RueckstandWaWiPoco rows. The quantity methods
 * then decide per RueckstandKopfPoco which PositionenSAP to cancel (MengeBearbeitet 0) or keep
 * (MengeBearbeitet = Menge), derive MengeNachbestellen from that, and spread the remaining
 * quantity over PositionenWaWi. EnterSessionData turns those decisions into AgendaPoco entries and
 * closes the session, and FindToAutoExport later collects auto-processable entries grouped by PZN.
 * Most multi-step writes run inside the shared _txManager with RepeatableRead, committing on
 * success and rolling back and rethrowing on failure. Closing or expiring a session blanks the
 * Kunde field of its ArtikelNachfragen.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Optimization;
using QUAVABEX.Tools;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services.Impl
{
	public class RueckstandService : IRueckstandService
	{
		private readonly ILoginService _loginService;
		private readonly IEinstellungenService _einstellungenService;
		private readonly IDateService _dateService;
		private readonly IAlphascheinDao _alphascheinDao;
		private readonly IAgendaDao _agendaDao;
		private readonly IArtikelNachfrageDao _artikelNachfrageDao;
		private readonly ILogger _logger;
		private readonly IRueckstandKopfDao _rueckstandKopfDao;
		private readonly IRueckstandSAPDao _rueckstandSAPDao;
		private readonly IRueckstandSAPInfoDao _rueckstandSAPInfoDao;
		private readonly IRueckstandSessionDao _sessionDao;
		private readonly IRueckstandWaWiDao _rueckstandWaWiDao;
		private readonly ISyncService _syncService;
		private readonly Func<IAgendaService> _agendaService;
		/// <summary>
		/// Holds one transaction at a time for the whole service; GetRueckstandKopfPoco,
		/// UpdateSession and SetSessionStatus open none of their own and run inside whichever
		/// transaction the caller has opened, if any.
		/// </summary>
		private readonly ITransactionManagerSingleDS _txManager;

		public RueckstandService(IRueckstandSAPDao rueckstandSAPDao, IAgendaDao agendaDao, IDateService dateService,
			ILoginService loginService, IEinstellungenService einstellungenService, ITransactionManagerSingleDS txManager,
			ILogger logger, IAlphascheinDao alphascheinDao, IRueckstandWaWiDao rueckstandWaWiDao,
			IRueckstandSAPInfoDao rueckstandSAPInfoDao, ISyncService syncService, Func<IAgendaService> agendaService,
			IRueckstandSessionDao sessionDao, IRueckstandKopfDao rueckstandKopfDao,
			IArtikelNachfrageDao artikelNachfrageDao)
		{
			_rueckstandSAPDao = rueckstandSAPDao;
			_agendaDao = agendaDao;
			_dateService = dateService;
			_loginService = loginService;
			_einstellungenService = einstellungenService;
			_txManager = txManager;
			_logger = logger;
			_alphascheinDao = alphascheinDao;
			_rueckstandWaWiDao = rueckstandWaWiDao;
			_rueckstandSAPInfoDao = rueckstandSAPInfoDao;
			_syncService = syncService;
			_agendaService = agendaService;
			_sessionDao = sessionDao;
			_rueckstandKopfDao = rueckstandKopfDao;
			_artikelNachfrageDao = artikelNachfrageDao;
		}

		/// <summary>
		/// Links each SAP row still lacking an Alphaschein to the earliest Alphaschein for its
		/// Bestellnummer, with one Update per match and no transaction opened here, so rows matched
		/// before a failure stay matched.
		/// </summary>
		public void PerformAlphascheinMatching()
		{
			foreach(var rueckstand in _rueckstandSAPDao.FindUnmatchedAlphaschein())
			{
				AlphascheinPoco alp = null;
				var bestellnummer = rueckstand.Bestellnummer;
				if(!string.IsNullOrEmpty(bestellnummer))
				{
					alp = _alphascheinDao.FindEarliestByBestellnummer(bestellnummer);
				}

				// A candidate counts only if its Belegdatum lies from one day before to seven days
				// after EntstandenAm: for EntstandenAm on day 10, Belegdatum day 9 through day 17
				// matches, while day 8 or day 18 is skipped and the row stays unmatched.
				if((alp == null) || (alp.Belegdatum < rueckstand.EntstandenAm.AddDays(-1)) || (alp.Belegdatum > rueckstand.EntstandenAm.AddDays(7)))
				{
					if(string.IsNullOrEmpty(bestellnummer))
					{
						_logger.LogTrace($"Rückstand mit leerer Bestellnummer ({rueckstand.BestellnummerSAP}, {rueckstand.BestellPosNrSAP})");
					} else
					{
						_logger.LogTrace($"Alphaschein zu Rückstand nicht gefunden ({rueckstand.BestellnummerSAP}, {rueckstand.BestellPosNrSAP})");
					}

					continue;
				}

				// Reached only with a non-null alp; a match inside the window but on a different
				// day is still stored, with a warning.
				if(alp?.Belegdatum != rueckstand.EntstandenAm)
				{
					_logger.LogWarning($"Entstehungsdatum von Rückstand ({rueckstand.BestellnummerSAP}, {rueckstand.BestellPosNrSAP}) passt nicht mit gefundenem Alphaschein zusammen.");
				}

				rueckstand.Alphaschein = alp;
				_rueckstandSAPDao.Update(rueckstand);
			}
		}

		[Obsolete("Nur für internes Testen der SAP-Schnittstelle gedacht.")]
		public AgendaPoco RueckstandAbsagen(RueckstandSAPPoco rueckstand)
		{
			_txManager.BeginTransaction(IsolationLevel.RepeatableRead);
			try
			{
				var agenda = _agendaDao.FindByFKeyZuRueckstandSAP(rueckstand, false).FirstOrDefault();
				if(agenda == null)
				{
					// The ArchiveNode comes from the session owning the row's Kopf (row, then
					// Kopf, then ZuRueckstandSession, then RekoLieferant); with AgendaTage 14,
					// Termin lies two weeks after now.
					agenda = new AgendaPoco {
						ArchiveNode = _sessionDao.FindOneByKey(_rueckstandKopfDao.FindOneByKey(rueckstand.Kopf, true).ZuRueckstandSession, true).RekoLieferant,
						Datum = _dateService.Now,
						AngelegtVon = _loginService.LoggedInUser,
						Art = AgendaArt.RueckstandAbsageSAP,
						Termin = _dateService.Now.AddDays(_einstellungenService.GetEinstellungen().AgendaTage),
						ZuRueckstandSAP = rueckstand,
						Status = AgendaStatus.AutoProcessed
					};
					_agendaDao.Insert(agenda);
					_txManager.CommitTransaction();
					return agenda;
				}

				// An existing entry that is both open and auto-processed is returned unchanged;
				// the commit only ends the transaction.
				if(agenda.Status.IsOpen() && agenda.Status.IsAutoProcessed())
				{
					_txManager.CommitTransaction();
					return agenda;
				}

				// Otherwise the status flags are switched back to open and auto-processed, and the
				// previous Fehlermeldung and ErledigtVon are cleared so the entry looks
				// unprocessed.
				agenda.Status = agenda.Status.ChangeToOpen().ChangeToIsAutoProcessed();
				agenda.Fehlermeldung = null;
				agenda.ErledigtVon = null;
				_agendaDao.Update(agenda);
				_txManager.CommitTransaction();
				return agenda;
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Materializes the entries once with ToList and hands them to ExportAgenda with a
		/// predicate matching entries without ZuRueckstandSAP, two messages and the entity kind.
		/// The two siblings below differ only in predicate, messages and kind, and
		/// RueckstandNachbestellen passes the same AgendaEintraegeERPAnpassen kind as
		/// RueckstandAnpassenERP.
		/// </summary>
		public Task<ImmutableList<AgendaPoco>> RueckstandAbsagenSAP(IEnumerable<AgendaPoco> rueckstandPositionen, UserPoco userToSetErledigtVon)
		{
			return _syncService.ExportAgenda(
				rueckstandPositionen.ToList(),
				userToSetErledigtVon, x => x.ZuRueckstandSAP == null,
				"Mindestens ein Agendaeintrag hat kein Absagen im SAP gesetzt.",
				SynchronizedEntityEnum.AgendaEintraegeAbsagenSAP,
				"Offene Lieferung kann nicht automatisch im SAP abgesagt werden.", null);
		}

		public Task<ImmutableList<AgendaPoco>> RueckstandAnpassenERP(IEnumerable<AgendaPoco> rueckstandPositionen, UserPoco userToSetErledigtVon)
		{
			return _syncService.ExportAgenda(
				rueckstandPositionen.ToList(),
				 userToSetErledigtVon, x => x.ZuRueckstandWaWi == null,
				"Mindestens ein Agendaeintrag hat keine Anpassung im ERP gesetzt.",
				SynchronizedEntityEnum.AgendaEintraegeERPAnpassen,
				"Offene Lieferung kann nicht automatisch im ERP angepasst werden.", null);
		}

		public Task<ImmutableList<AgendaPoco>> RueckstandNachbestellen(IEnumerable<AgendaPoco> rueckstandPositionen, UserPoco userToSetErledigtVon)
		{
			return _syncService.ExportAgenda(
				rueckstandPositionen.ToList(),
				userToSetErledigtVon, x => x.ZuRueckstandNachbestellen == null,
				"Mindestens ein Agendaeintrag hat keine Nachbestellung gesetzt.",
				SynchronizedEntityEnum.AgendaEintraegeERPAnpassen,
				"Offene Lieferung kann nicht automatisch nachbestellt werden.", null);
		}

		/// <summary>
		/// Throws InvalidOperationException, outside the try, while an active session exists for
		/// the supplier. The capability query is started before that check and awaited later. Every
		/// failure inside the try is logged and reported as (null, CallFailure) instead of being
		/// thrown.
		/// </summary>
		public async Task<(RueckstandSessionPoco, SyncActionSupportEnum? error)> StartNewWithFreshData(ArchiveNodePoco rekoLieferant)
		{
			RueckstandSessionPoco activeSession = GetActiveSession(rekoLieferant);
			var getVersionTask = _syncService.GetVersionedCapsErpAsync(SynchronizedEntityEnum.GetRueckstaende);

			if(activeSession != null)
			{
				throw new InvalidOperationException("Bevor eine neue Session angelegt werden kann, muss die aktive Session abgeschlossen werden.");
			}

			try
			{
				var getVersionResult = await getVersionTask;
				// Any result other than None aborts before anything is written, and that value is
				// returned as the error so the caller sees which capability problem occurred.
				if(getVersionResult != SyncActionSupportEnum.None)
				{
					switch(getVersionResult)
					{
						case SyncActionSupportEnum.NotCompatible:
							_logger.LogWarning("ERP-Typ nicht kompatibel");
							break;
						case SyncActionSupportEnum.NotSupported:
							_logger.LogWarning("ERP-Version nicht unterstützt");
							break;
						case SyncActionSupportEnum.NightRunning:
							_logger.LogWarning("Abrufen der Rückstände funktioniert im Nachtmodus nicht");
							break;
						case SyncActionSupportEnum.NoSyncServiceEndpoint:
							_logger.LogWarning("Bitte Sync-Einstellungen überprüfen");
							break;
						default:
							_logger.LogWarning("Problem, SyncActionSupportEnum Wert war {0}.", getVersionResult);
							break;
					}

					return (null, getVersionResult);
				}

				//Die nachsteh. Datenzugriffe sind nicht in die Session reingewrappt
				var treeModel = _einstellungenService.GetArchiveTreeModel(false);

				// Single throws unless exactly one VertriebswegMappingDict entry maps to
				// rekoLieferant.Id; because that happens inside the initializer, activeSession is
				// still null, and the catch only logs and returns CallFailure.
				activeSession = new RueckstandSessionPoco {
					Start = DateTime.Now,
					Status = RueckstandSessionStatus.Prepare,
					Vertriebsweg = new VertriebswegPoco {
						IsKeyOnly = true,
						Id = treeModel.VertriebswegMappingDict.Single(v => v.Value == rekoLieferant.Id).Key
					},
					RekoLieferant = rekoLieferant,
					AngelegtVon = _loginService.LoggedInUser
				};

				// The session row is stored before the sync and outside any transaction, so it
				// exists in the database while the sync runs; on a later failure the catch marks
				// it Geschlossen instead of deleting it.
				_sessionDao.Insert(activeSession);

				await _syncService.Sync(new List<SynchronizedEntityEnum> {
					SynchronizedEntityEnum.ReconSubscriber,
					SynchronizedEntityEnum.GetRueckstaende
				});

				try
				{
					_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

					IEnumerable<RueckstandKopfPoco> rueckstandKopfPocos = _rueckstandKopfDao.FindByFKeyZuRueckstandSession(activeSession, false);
					// Every Kopf of the new session without a RueckstandWaWiPoco gets a
					// placeholder with Menge 0 and no EntstandenAm, so afterwards each Kopf has at
					// least one WaWi row.
					foreach(var rkp in rueckstandKopfPocos)
					{
						var exists = _rueckstandWaWiDao.FindByFKeyKopf(rkp, false).Any();
						if(!exists)
						{
							_rueckstandWaWiDao.Insert(new RueckstandWaWiPoco {
								Kopf = rkp,
								Bezeichnung = rkp.GetBezeichnungFromPositionen(),
								EntstandenAm = null,
								Menge = 0,
								PZN = rkp.PZN
							});
						}
					}

					// Activation commits together with the placeholder inserts; Aktiv does not
					// trigger anonymization in SetSessionStatus.
					SetSessionStatus(activeSession, RueckstandSessionStatus.Aktiv);

					UpdateSession(activeSession);
					_txManager.CommitTransaction();
				} catch
				{
					_txManager.RollbackTransaction();
					throw;
				}

				return (activeSession, null);
			} catch(Exception ex)
			{
				// activeSession is non-null here only once the new session object was assigned,
				// that is after the capability check and mapping lookup succeeded. Errors during
				// this cleanup are logged and do not replace the CallFailure result.
				if(activeSession != null)
				{
					try
					{
						//Sollte die Session in DB gespeichert worden sein, Datensätze auf neutrale Weise abschließen
						SetSessionStatus(activeSession, RueckstandSessionStatus.Geschlossen);
						_sessionDao.Update(activeSession);
					} catch(Exception ex2)
					{
						//ignore this exception und weitermachen, aber loggen
						_logger.LogError(ex2, "Fehler beim Richtigstellen der Datenbank nach einer Fehlersituation.");
					}
				}

				_logger.LogError(ex, "Fehler beim Aufruf der Synchronisierung für Rückstände aus dem ERP-System.");
				return (null, SyncActionSupportEnum.CallFailure);
			}
		}

		public void UpdateRueckstaendeWaWi(IEnumerable<RueckstandWaWiPoco> rueckstaendeWaWi)
		{
			// Null or empty input is a no-op; Any() enumerates the sequence once before Update
			// enumerates it again.
			if(rueckstaendeWaWi == null || !rueckstaendeWaWi.Any())
			{
				return;
			}

			_rueckstandWaWiDao.Update(rueckstaendeWaWi);
		}

		public void UpdateRueckstaendeWaWi(RueckstandWaWiPoco rueckstandWaWi)
		{
			if(rueckstandWaWi == null)
			{
				return;
			}

			_rueckstandWaWiDao.Update(rueckstandWaWi);
		}

		/// <summary>
		/// Returns null for null input. Otherwise it reloads the Kopf by key and fills
		/// PositionenSAP (each with its Infos), PositionenWaWi and ArtikelNachfragen, issuing one
		/// query per collection plus one per SAP position.
		/// </summary>
		public RueckstandKopfPoco GetRueckstandKopfPoco(RueckstandKopfPoco rueckstandKopfPoco)
		{
			if(rueckstandKopfPoco == null)
			{
				return null;
			}

			RueckstandKopfPoco result = _rueckstandKopfDao.FindOneByKey(rueckstandKopfPoco, false);
			result.PositionenSAP = _rueckstandSAPDao.FindByFKeyKopf(result, false).ToList();
			foreach(var pos_sap in result.PositionenSAP)
			{
				pos_sap.Infos = _rueckstandSAPInfoDao.FindByFKeyKopf(pos_sap, false).ToList();
			}

			result.PositionenWaWi = _rueckstandWaWiDao.FindByFKeyKopf(result, false).ToList();
			result.ArtikelNachfragen = _artikelNachfrageDao.FindByFKeyKopf(result, false).ToList();

			return result;
		}

		/// <summary>
		/// A null session yields null rather than an empty list.
		/// </summary>
		public List<RueckstandKopfPoco> GetRueckstandKopfPocos(RueckstandSessionPoco rueckstandSessionPoco)
		{
			if(rueckstandSessionPoco == null)
			{
				return null;
			}

			return _rueckstandKopfDao.FindByFKeyZuRueckstandSessionEager(rueckstandSessionPoco).ToList();
		}


		/// <summary>
		/// Cancels one SAP position by setting its MengeBearbeitet to 0. In the same transaction it
		/// recomputes MengeNachbestellen and the WaWi split from the freshly loaded Kopf and stores
		/// the position, the Kopf and every WaWi row. Single throws, rolling everything back,
		/// unless exactly one loaded position matches the key of poco.
		/// </summary>
		public RueckstandKopfPoco Absagen(RueckstandSAPPoco poco)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				var rueckstandKopfPocoQuery = GetRueckstandKopfPoco(poco.Kopf);
				var pos = rueckstandKopfPocoQuery.PositionenSAP.Single(x => x.EqualsKey(poco));
				pos.MengeBearbeitet = 0;
				_rueckstandSAPDao.Update(pos);

				// Order matters: GetNachbestellung reads the position just changed, and
				// ApplyErpSuggestion reads the new MengeNachbestellen.
				rueckstandKopfPocoQuery.MengeNachbestellen = GetNachbestellung(rueckstandKopfPocoQuery);
				_rueckstandKopfDao.Update(rueckstandKopfPocoQuery);

				ApplyErpSuggestion(rueckstandKopfPocoQuery);
				foreach(var p in rueckstandKopfPocoQuery.PositionenWaWi)
				{
					_rueckstandWaWiDao.Update(p);
				}
				_txManager.CommitTransaction();

				return rueckstandKopfPocoQuery;
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Mirrors Absagen: restores the position to its full Menge so it counts as kept again,
		/// then runs the same recompute and save sequence.
		/// </summary>
		public RueckstandKopfPoco AbsagenAufheben(RueckstandSAPPoco poco)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				var rueckstandKopfPocoQuery = GetRueckstandKopfPoco(poco.Kopf);
				var pos = rueckstandKopfPocoQuery.PositionenSAP.Single(x => x.EqualsKey(poco));
				pos.MengeBearbeitet = pos.Menge;
				_rueckstandSAPDao.Update(pos);

				rueckstandKopfPocoQuery.MengeNachbestellen = GetNachbestellung(rueckstandKopfPocoQuery);
				_rueckstandKopfDao.Update(rueckstandKopfPocoQuery);

				ApplyErpSuggestion(rueckstandKopfPocoQuery);
				foreach(var p in rueckstandKopfPocoQuery.PositionenWaWi)
				{
					_rueckstandWaWiDao.Update(p);
				}
				_txManager.CommitTransaction();

				return rueckstandKopfPocoQuery;
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		public RueckstandKopfPoco Absagen(RueckstandWaWiPoco poco)
		{
			throw new NotSupportedException("Momentan deaktiviert");
		}

		public RueckstandKopfPoco AbsagenAufheben(RueckstandWaWiPoco poco)
		{
			throw new NotSupportedException("Momentan deaktiviert");
		}

		/// <summary>
		/// Returns true and settles the Kopf directly when all Unbekannt positions with Menge &gt;
		/// 0 together fit into the open amount MengeHC - MengeBearbeitet: they are all cancelled
		/// and MengeBearbeitet is raised to MengeHC minus their sum. Example: MengeHC 20 and
		/// MengeBearbeitet 12 give stornoRest 8; candidates 3 and 4 sum to 7, so both get 0 and
		/// MengeBearbeitet becomes 13. With candidates 5 and 6 (11 &gt; 8) nothing changes and
		/// false is returned.
		/// </summary>
		private bool CheckAndCorrectMaxStornoMenge(RueckstandKopfPoco rueckstandKopfPoco)
		{
			if(!rueckstandKopfPoco.MengeBearbeitet.HasValue)
			{
				return false;
			}

			var potStornos = rueckstandKopfPoco.PositionenSAP.Where(p => p.Typ == RueckstandSAPTyp.Unbekannt).Where(p => p.Menge > 0);
			// MengeHC must be set here; a null difference makes .Value throw.
			decimal stornoRest = (rueckstandKopfPoco.MengeHC - rueckstandKopfPoco.MengeBearbeitet).Value;
			decimal sumPotStornos = potStornos.Sum(p => p.Menge) ?? 0;
			if(sumPotStornos <= stornoRest)
			{
				rueckstandKopfPoco.MengeBearbeitet = rueckstandKopfPoco.MengeHC - sumPotStornos;
				foreach(var p in potStornos)
				{
					p.MengeBearbeitet = 0;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Vorschlag: Möglichst kleinsten quadr. Fehler finden (Gewicht = 1)
		/// </summary>
		/// <param name="rueckstandKopfPoco"></param>
		private void ApplySAPSuggestionSmallest(RueckstandKopfPoco rueckstandKopfPoco)
		{
			// Keeps a set of candidates whose whole-number quantities reach the largest total not
			// above a capacity of the integer sum minus the cancel amount rounded up, ranked by
			// the value computed below; every other candidate gets MengeBearbeitet 0.
			using(_logger.BeginScope("ApplySAPSuggestionSmallest"))
			{
				using(new TimeMeasure2(_logger, "Berechnung dauerte ", LogLevel.Information))
				{
					var potStornos = rueckstandKopfPoco.PositionenSAP.Where(p => p.Typ == RueckstandSAPTyp.Unbekannt).Where(p => p.Menge > 0).ToList();
					var stornoMenge = (rueckstandKopfPoco.MengeHC - rueckstandKopfPoco.MengeBearbeitet).Value;
					foreach(var p in potStornos)
					{
						p.MengeBearbeitet = p.Menge;
					}

					// Nothing is left to cancel, so all candidates keep the full Menge set just
					// above.
					if(stornoMenge <= 0)
					{
						return;
					}

					if(potStornos.Any(p => (int)p.Menge != p.Menge))
					{
						_logger.LogWarning("Für den Artikel " + rueckstandKopfPoco.GetBezeichnungFromPositionen() + " gibt es mindestens eine SAP-Position wo die Menge keine ganze Zahl ist.");
					}

					decimal sapPosStornierbarMenge = potStornos.Sum(p => p.Menge ?? 0);
					var sapPosStornierbarMengeInt = potStornos.Sum(p => (int)p.Menge);
					// Capacity for the kept set: the integer total minus the cancel amount rounded
					// up. For example, candidates 4, 3 and 2 with stornoMenge 4.5 give 9 - 5 = 4.
					// The int casts truncate fractional Menge values, which the warnings report.
					var sapPosStornierbarMengeToKeepInt = sapPosStornierbarMengeInt - (int)Math.Ceiling(stornoMenge);

					if(stornoMenge != (int)stornoMenge)
					{
						_logger.LogWarning(string.Format("stornoMenge {0} ist keine ganze Zahl.", stornoMenge));
					}

					if(sapPosStornierbarMengeInt != sapPosStornierbarMenge)
					{
						_logger.LogWarning(string.Format("sapPosStornierbarMenge {0} ist keine ganze Zahl.", sapPosStornierbarMenge));
					}

					_logger.LogInformation(string.Format("stornoMenge={0}, sapPosStornierbarMengeInt={1}, sapPosStornierbarMengeToKeepInt={2}", stornoMenge, sapPosStornierbarMengeInt, sapPosStornierbarMengeToKeepInt));

					List<BinaryKnapsackDynamicProgrammingDoubleValues<PositionForOpt>.Result> ergs;
					using(new TimeMeasure2(_logger, "Knapsack Berechnung dauerte ", LogLevel.Information))
					{
						//Knapsack-Problem: der Satz an Positionen so, dass die sie die restl. Menge groß genug sind um die Differenz zwischen Rivis Menge und der SAP-Menge auszumachen, abgesehen der jüngsten Positionen
						//Die jüngsten Positionen auf die Menge null setzen, und den Rest wie in den SAP übernehmen.

						//Modell für die Tabelle, die zwei Max-Probleme löst, um zum Ziel zu kommen:
						// * Maximiere die Sichtbarkeit der jüngsten Rückstände
						// * Maximiere die Summe der möglichen Mengen die in SAP storniert werden dürfen ohne eine Unterdeckung zu riskieren
						var knapsack = new BinaryKnapsackDynamicProgrammingDoubleValues<PositionForOpt>(val => val.menge, val => val.value);

						var tomorrow = DateTime.Today.AddDays(1);

						// Weight is the truncated Menge. Value is log2(Menge + 1) times the whole
						// days from the creation date to tomorrow, so a row created today counts 1
						// day and one created three days ago counts 4. Menge 3 created three days
						// ago scores 2 * 4 = 8, and Menge 3 created today scores 2, so older and
						// larger rows rank higher for being kept.
						var elements = potStornos.Select(p => {
							var menge = p.Menge.Value;

							// Diese Funktion verleiht jüngsten Rückständen einen exponentiell-ansteigenden Wert, die vom Abstand des Entstehungsdatums zum kommenden Tag abhängt, gedämpft nach einem logartihmischen Wachstum der Mengenzahl
							// Mathematisch soll etwa Folgendes wirken: Summe aller Pos (log(Pos) * Tagesabstand_Pos)
							var value = Math.Log((double)menge + 1, 2) * (int)(tomorrow - p.EntstandenAm.Date).TotalDays;

							return new PositionForOpt((int)menge, value, p);
						}).ToList();

						// Solved with the capacity computed above; the loop below resets every
						// candidate to 0 before the chosen result marks its elements as kept.
						ergs = knapsack.SolveForAllWeights(elements, sapPosStornierbarMengeToKeepInt);
					}

					foreach(var x in potStornos)
					{
						x.MengeBearbeitet = 0;
					}

					// The result with the largest Weight wins. With candidates 4, 3 and 2 and
					// capacity 4 only the 4 is kept, so 3 + 2 = 5, which covers 4.5, is cancelled.
					// An empty result list leaves every candidate cancelled.
					if(ergs.Any())
					{
						var ret_pos = ergs.ArgMax(x => x.Weight).Elements;
						foreach(var x in ret_pos)
						{
							x.pos.MengeBearbeitet = x.pos.Menge;
						}
					}
				}
			}
		}

		/// <summary>
		/// Vorschlag: Vorschlag nach dem Youngest-Prinzip machen (Wenn z. B. die letzten drei zusammen größer als die Differenz der Menge sind, dann soll herausdestilliert werden)
		/// </summary>
		/// <param name="rueckstandKopfPoco"></param>
		private void ApplySAPSuggestionYoungest(RueckstandKopfPoco rueckstandKopfPoco)
		{
			//Für den von Rivi erzeugten Vorschlag soll man die jüngsten Positionen, die am frühesten wieder einlaufen mit den Mengen 0 erzeugen, und der Rest nach SAP.
			var orderedPositions = rueckstandKopfPoco.PositionenSAP
				.Where(x => x.Typ == RueckstandSAPTyp.Unbekannt)
				.Where(p => p.Menge > 0)
				.ToList();

			// Without candidates nothing is touched, so their MengeBearbeitet stays as the copy
			// had it.
			if(!orderedPositions.Any())
			{
				return;
			}

			decimal stornoRest = (rueckstandKopfPoco.MengeHC - rueckstandKopfPoco.MengeBearbeitet).Value;
			// storno holds the amount still to keep, which is the candidate total minus the open
			// amount: stornoRest 5 with candidates 4, 3 and 2 gives 9 - 5 = 4.
			decimal storno = orderedPositions.Sum(x => x.Menge.Value) - stornoRest;

			// Walking oldest first, with ties broken by BestellnummerSAP, each position is kept
			// whole if it fits into what is left to keep and is cancelled otherwise, so the
			// youngest end up cancelled. In the example 4 is kept and storno drops to 0, then 3
			// and 2 get 0. If stornoRest is at least the total, every candidate is cancelled; if
			// it is 0 or below, every one is kept.
			foreach(var pos in
				 orderedPositions
				  .OrderBy(sap => sap.EntstandenAm)
				  .ThenBy(sap => sap.BestellnummerSAP))
			{
				if(pos.Menge <= storno)
				{
					storno -= pos.Menge.Value;
					pos.MengeBearbeitet = pos.Menge;
				} else
				{
					pos.MengeBearbeitet = 0;
				}
			}
		}

		/// <summary>
		/// Spreads the quantity left after reordering, MengeBearbeitet minus MengeNachbestellen
		/// (null counts as 0), over PositionenWaWi; the method does nothing while MengeBearbeitet
		/// is null.
		/// </summary>
		private void ApplyErpSuggestion(RueckstandKopfPoco rueckstandKopf)
		{
			if(rueckstandKopf.MengeBearbeitet == null)
			{
				return;
			}

			var sumAnpassen = rueckstandKopf.MengeBearbeitet.Value - rueckstandKopf.MengeNachbestellen.GetValueOrDefault();
			var sumWaWiPos = rueckstandKopf.PositionenWaWi.Sum(p => p.Menge.GetValueOrDefault());

			// The amount covers every WaWi row: all keep their Menge and the first row absorbs the
			// surplus. Example: MengeBearbeitet 10 and MengeNachbestellen 2 give 8; rows 3 and 4
			// sum to 7, so both keep their Menge and the first becomes 4.
			if(sumAnpassen >= sumWaWiPos) // Ist die zu stornierende Menge gleich der Menge aus dem SAP, geändert um eine ggf. notwendige Nachbestellung, oder ist sie gar größer?
			{
				if(rueckstandKopf.PositionenWaWi.Any())
				{
					foreach(var p in rueckstandKopf.PositionenWaWi)
					{
						p.MengeBearbeitet = p.Menge;
					}
					var posWaWi = rueckstandKopf.PositionenWaWi.First();
					posWaWi.MengeBearbeitet += sumAnpassen - sumWaWiPos; // Richtigstellen
				} else
				{ // Wenn es keinen alten Eintrag fürs Anpassen gibt, einen neuen erstellen
					// The new row carries only Menge; it gets no Kopf or MengeBearbeitet here.
					rueckstandKopf.PositionenWaWi.Add(new RueckstandWaWiPoco {
						Menge = sumAnpassen
					});
				}
			} else
			{ // Zu stornierende Menge ist geringer. Die alte Menge wird ggf. geringer eingesetzt (hierarchisch von spät nach früh)
				// The amount is below the WaWi total: rows with Menge > 0 are filled from last to
				// first, each taking at most what is left. Example: 5 over rows 3 and 4 gives the
				// 4-row 4 and the 3-row 1. Once nothing is left, later rows get 0, and rows with
				// Menge of 0 or below keep their MengeBearbeitet.
				foreach(var rueckstandWaWiPoco in (from x in rueckstandKopf.PositionenWaWi
												   where x.Menge > 0
												   select x).Reverse())
				{
					if(rueckstandWaWiPoco.Menge <= sumAnpassen)
					{
						rueckstandWaWiPoco.MengeBearbeitet = rueckstandWaWiPoco.Menge;
					} else
					{
						rueckstandWaWiPoco.MengeBearbeitet = sumAnpassen;
					}

					sumAnpassen -= rueckstandWaWiPoco.MengeBearbeitet.Value;
				}
			}
		}

		/// <summary>
		/// Works on CopyDeep of the input, so the caller's object is not modified and nothing is
		/// saved; null yields null.
		/// </summary>
		public RueckstandKopfPoco Suggestions(RueckstandKopfPoco rueckstandKopfPoco, RueckstandStornierenArt rueckstandSuggestion)
		{
			if(rueckstandKopfPoco == null)
			{
				return null;
			}

			RueckstandKopfPoco copyRueckstandKopfPoco = rueckstandKopfPoco.CopyDeep();

			if(copyRueckstandKopfPoco.MengeBearbeitet.HasValue)
			{
				// The chosen strategy runs only when CheckAndCorrectMaxStornoMenge could not
				// settle the positions itself; strategy values other than Smallest and Youngest
				// leave the SAP positions as they are.
				if(!CheckAndCorrectMaxStornoMenge(copyRueckstandKopfPoco))
				{
					switch(rueckstandSuggestion)
					{
						case RueckstandStornierenArt.Smallest:
							ApplySAPSuggestionSmallest(copyRueckstandKopfPoco);
							break;
						case RueckstandStornierenArt.Youngest:
							ApplySAPSuggestionYoungest(copyRueckstandKopfPoco);
							break;
					}
				}

				// Both follow-ups run in either case and read the SAP decisions just made;
				// GetNachbestellung must come first because ApplyErpSuggestion subtracts
				// MengeNachbestellen.
				copyRueckstandKopfPoco.MengeNachbestellen = GetNachbestellung(copyRueckstandKopfPoco);

				ApplyErpSuggestion(copyRueckstandKopfPoco);
			} else
			{
				// Without a Kopf MengeBearbeitet, every derived value is cleared, which resets the
				// suggestion.
				copyRueckstandKopfPoco.MengeNachbestellen = null;
				foreach(var p in copyRueckstandKopfPoco.PositionenSAP)
				{
					p.MengeBearbeitet = null;
				}
				foreach(var p in copyRueckstandKopfPoco.PositionenWaWi)
				{
					p.MengeBearbeitet = null;
				}
			}

			return copyRueckstandKopfPoco;
		}

		/// <summary>
		/// Saves the Kopf, its SAP list and its WaWi list in one transaction; null is ignored.
		/// </summary>
		public void UpdateRueckstand(RueckstandKopfPoco rueckstandKopfPoco)
		{
			if(rueckstandKopfPoco != null)
			{
				try
				{
					_txManager.BeginTransaction(IsolationLevel.RepeatableRead);
					_rueckstandKopfDao.Update(rueckstandKopfPoco);
					_rueckstandSAPDao.Update(rueckstandKopfPoco.PositionenSAP);
					_rueckstandWaWiDao.Update(rueckstandKopfPoco.PositionenWaWi);
					_txManager.CommitTransaction();
				} catch(Exception)
				{
					_txManager.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Quantity to reorder: the Kopf MengeBearbeitet minus the Menge of every SAP position not
		/// cancelled (MengeBearbeitet null or non-zero), floored at 0, with null Menge values
		/// skipped by Sum. Example: MengeBearbeitet 10 with positions 4 kept, 3 cancelled and 2
		/// undecided gives 10 - 6 = 4; if 12 are kept the result is 0. A null PositionenSAP counts
		/// as nothing kept.
		/// </summary>
		private decimal? GetNachbestellung(RueckstandKopfPoco poco)
		{
			if(poco == null || poco.MengeBearbeitet == null)
			{
				return null;
			}

			var sapAbsagen = poco.PositionenSAP?
					.Where(sap => !sap.MengeBearbeitet.HasValue || sap.MengeBearbeitet.Value != 0)
					.Sum(sap => sap.Menge);
			var result = poco.MengeBearbeitet.Value - (sapAbsagen ?? 0);
			return Math.Max(0, result);
		}

		public RueckstandSessionPoco GetActiveSession(ArchiveNodePoco rekoLieferant)
		{
			return _sessionDao.GetActiveSession(rekoLieferant);
		}

		/// <summary>
		/// A plain update without its own transaction; StartNewWithFreshData calls it inside one.
		/// </summary>
		public void UpdateSession(RueckstandSessionPoco sessionPoco)
		{
			_sessionDao.Update(sessionPoco);
		}

		/// <summary>
		/// Deletes the session and everything below it in one transaction, removing child rows
		/// before the rows their keys point to: WaWi rows, SAP infos, SAP positions and
		/// ArtikelNachfragen, then each Kopf, and finally the session.
		/// </summary>
		public void DeleteSessionCascading(RueckstandSessionPoco sessionPoco)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				//Löschen aller WaWi-Korrekturen
				foreach(var rueckstandKopfPoco in _rueckstandKopfDao.FindByFKeyZuRueckstandSessionEager(sessionPoco))
				{
					// The eager load only supplies the Kopf rows and SAP positions to iterate;
					// each delete reloads its rows through the DAO lookup.
					_rueckstandWaWiDao.Delete(_rueckstandWaWiDao.FindByFKeyKopf(rueckstandKopfPoco, true));

					//Anmerkungen zu den SAP-Positionen
					foreach(var rueckstandSapPoco in rueckstandKopfPoco.PositionenSAP)
					{
						_rueckstandSAPInfoDao.Delete(_rueckstandSAPInfoDao.FindByFKeyKopf(rueckstandSapPoco, true));
					}

					//Positionen in SAP
					_rueckstandSAPDao.Delete(_rueckstandSAPDao.FindByFKeyKopf(rueckstandKopfPoco, true));

					_artikelNachfrageDao.Delete(_artikelNachfrageDao.FindByFKeyKopf(rueckstandKopfPoco, true));

					//Kopf selbst (Header)
					_rueckstandKopfDao.Delete(_rueckstandKopfDao.FindOneByKey(rueckstandKopfPoco, true));
				}

				_sessionDao.Delete(sessionPoco);

				_txManager.CommitTransaction();
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Closes a session by turning decisions into agenda entries. Only Kopf rows with
		/// ErledigtDurch set and a MengeBearbeitet count. Each yields a reorder entry if
		/// MengeNachbestellen &gt; 0, one cancel entry per SAP position with MengeBearbeitet 0, and
		/// one adjust entry per WaWi row whose MengeBearbeitet is set and differs from Menge.
		/// Entries, session status and anonymization commit together.
		/// </summary>
		public async Task<List<AgendaPoco>> EnterSessionData(RueckstandSessionPoco sessionPoco)
		{
			List<AgendaPoco> agendaRet = new List<AgendaPoco>();

			try
			{
				var rueckFroAgenda = _rueckstandKopfDao.FindByFKeyZuRueckstandSessionEager(sessionPoco).Where(a => (a.ErledigtDurch != null) && a.MengeBearbeitet.HasValue);

				var agendaTage = _einstellungenService.GetEinstellungen().AgendaTage;

				// The ERP capability is awaited before the transaction opens; when it is
				// supported, every created entry is flagged as executable and auto-processable.
				bool refreshNeededAfterErpPutSucceeded = (await _syncService.GetVersionedCapsErpAsync(SynchronizedEntityEnum.AgendaEintraegeERPAnpassen)).IsSupported();

				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				// now and agendaTerm are taken once, so all entries of this run share Datum and
				// Termin.
				var now = _dateService.Now;
				var agendaTerm = now.AddDays(agendaTage);

				foreach(var kopf in rueckFroAgenda)
				{
					var bez = kopf.GetBezeichnungFromPositionen() ?? "<Unbenannter Artikel>";

					// A null MengeNachbestellen compares as false, so no reorder entry is created.
					if(kopf.MengeNachbestellen > 0) // Artikel nachbestellen
					{
						var agenda = new AgendaPoco {
							ArchiveNode = sessionPoco.RekoLieferant,
							Datum = now,
							AngelegtVon = _loginService.LoggedInUser,
							Art = AgendaArt.RueckstandAnpassenERP,
							Termin = agendaTerm,
							Aufgabe = $"Nachbestellung von {kopf.MengeNachbestellen:N0}x {bez}, PZN {kopf.PZN} bei Obleza Telnovia in der WaWi anlegen.",
							ZuRueckstandNachbestellen = kopf
						};
						if(refreshNeededAfterErpPutSucceeded)
						{
							agenda.Status = agenda.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction().ChangeToCanBeAutoProcessed();
						}

						_agendaDao.Insert(agenda);

						agendaRet.Add(agenda);
					}

					foreach(var sap in kopf.PositionenSAP.Where(s => s.MengeBearbeitet == 0))
					{
						var agenda = new AgendaPoco {
							ArchiveNode = sessionPoco.RekoLieferant,
							Datum = now,
							AngelegtVon = _loginService.LoggedInUser,
							Art = AgendaArt.RueckstandAbsageSAP,
							Termin = agendaTerm,
							Aufgabe = $"Offene Lieferung absagen von {sap.Menge:N0}x {bez}, {kopf.PZN} (Auftrag {sap.BestellnummerSAP}) bei Obleza Telnovia.",
							ZuRueckstandSAP = sap
						};
						if(refreshNeededAfterErpPutSucceeded)
						{
							agenda.Status = agenda.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction().ChangeToCanBeAutoProcessed();
						}

						_agendaDao.Insert(agenda);

						agendaRet.Add(agenda);
					}

					// A MengeBearbeitet of 0 produces a cancel text; any other differing value
					// produces an adjust-from-to text.
					foreach(var waWi in kopf.PositionenWaWi.Where(w => (w.MengeBearbeitet != null) && (w.MengeBearbeitet != w.Menge)))
					{
						var agenda = new AgendaPoco {
							ArchiveNode = sessionPoco.RekoLieferant,
							Datum = now,
							AngelegtVon = _loginService.LoggedInUser,
							Art = AgendaArt.RueckstandAnpassenERP,
							Termin = agendaTerm,
							Aufgabe = ((waWi.MengeBearbeitet == 0) ?
								$"Offene Lieferung stornieren von {waWi.Menge:N0}x {bez}, PZN {kopf.PZN} bei Obleza Telnovia in der WaWi." :
								$"Offene Lieferung anpassen von {waWi.Menge:N0}x auf {waWi.MengeBearbeitet:N0}x {bez}, PZN {kopf.PZN} bei Obleza Telnovia in der WaWi."),
							ZuRueckstandWaWi = waWi
						};
						if(refreshNeededAfterErpPutSucceeded)
						{
							agenda.Status = agenda.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction().ChangeToCanBeAutoProcessed();
						}

						_agendaDao.Insert(agenda);

						agendaRet.Add(agenda);
					}
				}

				// Geschlossen also blanks the customer names of the session's ArtikelNachfragen;
				// ErledigtAm uses the system clock, unlike Datum above, which comes from
				// IDateService.
				SetSessionStatus(sessionPoco, RueckstandSessionStatus.Geschlossen);
				sessionPoco.ErledigtVon = _loginService.LoggedInUser;
				sessionPoco.ErledigtAm = DateTime.Now;
				_sessionDao.Update(sessionPoco);

				_txManager.CommitTransaction();

				return agendaRet;
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Marks a session Abgelaufen with ErledigtAm but no ErledigtVon, anonymizing its
		/// ArtikelNachfragen in the same transaction.
		/// </summary>
		public void SetSessionAbgelaufen(RueckstandSessionPoco sessionPoco)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				SetSessionStatus(sessionPoco, RueckstandSessionStatus.Abgelaufen);
				sessionPoco.ErledigtAm = DateTime.Now;
				_sessionDao.Update(sessionPoco);

				_txManager.CommitTransaction();
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Blanks Kunde on every entry in memory first; a failing Update is only logged, so closing
		/// a session continues even if the names remain in the database.
		/// </summary>
		private void AnonymisiereKundendaten(List<ArtikelNachfragePoco> listToAnonym)
		{
			if(listToAnonym != null)
			{
				listToAnonym.ForEach(s => s.Kunde = ""); // Datenschutz!
				try
				{
					//keine Transaction, denn es ist beim Schließen der Session nicht notwendig
					_artikelNachfrageDao.Update(listToAnonym);
				} catch(Exception ex)
				{
					_logger.LogError(ex, "Fehler beim Anonymisieren der Kundennamen in der Datenbank.");
				}
			}
		}
		/// <summary>
		/// Only Geschlossen and Abgelaufen trigger anonymization, which reloads the session's Kopf
		/// rows eagerly; other statuses only set the field in memory.
		/// </summary>
		private void SetSessionStatus(RueckstandSessionPoco sessionPoco, RueckstandSessionStatus status)
		{
			sessionPoco.Status = status;
			if(status == RueckstandSessionStatus.Geschlossen || status == RueckstandSessionStatus.Abgelaufen)
			{
				foreach(RueckstandKopfPoco rueckstandKopfPoco in _rueckstandKopfDao.FindByFKeyZuRueckstandSessionEager(sessionPoco))
				{
					AnonymisiereKundendaten(rueckstandKopfPoco.ArtikelNachfragen);
				}
			}
		}

		/// <summary>
		/// Diese Methode macht die letzte ansteuerung des Zielsystems ungültig und erlaubt manuelle Bearbeitung des Agendaeintrags
		/// </summary>
		/// <param name="agenda"></param>
		public void AgendaErpChangeToManual(AgendaPoco agenda)
		{
			// Clears all four automation flags on the object only; nothing is saved here, so the
			// caller has to persist the agenda.
			agenda.Status = agenda.Status.ChangeToCannotGenerallyExecuteAction().ChangeToCannotExecuteAction().ChangeToCannotBeAutoProcessed().ChangeToIsnotAutoProcessed();
		}

		/// <summary>
		/// Collects unreleased, auto-processed agenda entries linked to a WaWi row or a reorder
		/// Kopf and returns them grouped by PZN in two lists, reorder groups first and adjust
		/// groups second.
		/// </summary>
		public IRueckstandServiceData.ToAutoExport FindToAutoExport()
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);
				// SplitBy partitions on whether ZuRueckstandNachbestellen is set; the tuple is
				// deconstructed as reorder entries first and adjust entries second.
				var (nachbestellEintraege, anpassungsEintraege) = _agendaDao.FindAgendaEintraege(freigegeben: false)
					.Where(a => a.Status.IsAutoProcessed())
					.Where(a => a.ZuRueckstandWaWi != null || a.ZuRueckstandNachbestellen != null)
					.ToList()
					.SplitBy(a => a.ZuRueckstandNachbestellen != null);


				// Each distinct referenced Kopf, WaWi row and session is loaded once with
				// relations and keyed with the key comparers, so a lookup by a key-only reference
				// finds the loaded instance.
				var rueckstandKopfMap = _rueckstandKopfDao.FindByKey(nachbestellEintraege
					.Select(a => a.ZuRueckstandNachbestellen)
					.Distinct(RueckstandKopfPoco.KeyEqComparer), includeRelations: true)
					.ToDictionary(x => x, RueckstandKopfPoco.KeyEqComparer);

				var rueckstandWaWiMap = _rueckstandWaWiDao.FindByKey(anpassungsEintraege
					.Select(a => a.ZuRueckstandWaWi)
					.Distinct(RueckstandWaWiPoco.KeyEqComparer), includeRelations: true)
					.ToDictionary(x => x, RueckstandWaWiPoco.KeyEqComparer);

				var rueckstandSessionMap = _sessionDao.FindByKey(rueckstandWaWiMap.Keys
					.Select(rkp => rkp.Kopf.ZuRueckstandSession)
					.Concat(rueckstandKopfMap.Keys
						.Select(k => k.ZuRueckstandSession))
					.Distinct(RueckstandSessionPoco.KeyEqComparer), includeRelations: true)
					.ToDictionary(x => x, RueckstandSessionPoco.KeyEqComparer);

				// Only the reads need the transaction; it is committed before the in-memory
				// rewiring below.
				_txManager.CommitTransaction();


				// References are swapped for the loaded instances, so entries pointing to the same
				// Kopf, WaWi row or session share one object afterwards; an indexer throws
				// KeyNotFoundException for a key that FindByKey did not return.
				foreach(var rPoco in rueckstandWaWiMap.Keys
					.Select(p => p.Kopf)
					.Concat(rueckstandKopfMap.Keys))
				{
					rPoco.ZuRueckstandSession = rueckstandSessionMap[rPoco.ZuRueckstandSession];
				}
				foreach(AgendaPoco anpassen in anpassungsEintraege)
				{
					anpassen.ZuRueckstandWaWi = rueckstandWaWiMap[anpassen.ZuRueckstandWaWi];
				}
				foreach(AgendaPoco nachbestell in nachbestellEintraege)
				{
					nachbestell.ZuRueckstandNachbestellen = rueckstandKopfMap[nachbestell.ZuRueckstandNachbestellen];
				}


				// Groups by PZN, with null grouped as the empty string: reorder entries for PZNs
				// X, X and Y yield two groups, one of two entries and one of one.
				var nachbestellTasks = nachbestellEintraege
					.GroupBy(a => a.ZuRueckstandNachbestellen.PZN ?? "")
					.Select(g => g.ToImmutableList())
					.ToImmutableList();

				var anpassungsTasks = anpassungsEintraege
					.GroupBy(a => a.ZuRueckstandWaWi.PZN ?? "")
					.Select(g => g.ToImmutableList())
					.ToImmutableList();

				return new(nachbestellTasks, anpassungsTasks);
			} catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Knapsack element: menge is the integer weight and value the score, both read through the
		/// lambdas given to the solver; pos leads the chosen elements back to their SAP position
		/// and must not be null.
		/// </summary>
		private readonly struct PositionForOpt
		{
			public readonly int menge;
			public readonly double value;
			public readonly RueckstandSAPPoco pos;

			public PositionForOpt(int menge, double value, RueckstandSAPPoco pos)
			{
				this.menge = menge;
				this.value = value;
				this.pos = pos ?? throw new ArgumentNullException(nameof(pos));
			}
		}
	}
}
