/*
 * Keeps Beleg records and their linked reconciliation records in step: each Beleg points to at
 * most one Alphaschein, Tageslieferschein, Gutschrift or Rechnung and sits in an archive node
 * chosen per supplier and document type. The CreateBelegFor* methods insert a Beleg for a record
 * that already exists, while the CreateBelegAnd* methods first have the matching service create
 * the linked record, then insert the Beleg and optionally attach files. Update, transfer, delete
 * and move first do the linked record's work through its own service, then write the Beleg. Those
 * compound methods share one transaction manager: begin, work, commit, and on any exception roll
 * back and rethrow. Where more than one link is set, the checks run in the order Alphaschein,
 * Tageslieferschein, Gutschrift, Rechnung, and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Services;
using Unity;
using Unity.Resolution;
using Microsoft.Extensions.Logging;
using Obleza.DB;
using Obleza.DB.DAO;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Services.Impl
{
	public class BelegService : IBelegService
	{
		private readonly ILogger _logger;

		/// <summary>
		/// Shared transaction manager; every CreateBelegAnd*, Update, Transfer, Delete and Move
		/// method wraps its work in BeginTransaction and CommitTransaction on it.
		/// </summary>
		private readonly ITransactionManagerSingleDS _txManager;
		private readonly IBelegDao _belegDao;
		private readonly IDokumentDao _dokumentDao;
		private readonly IAlphascheinDao _alphascheinDao;
		private readonly IAlphascheinPositionDao _alphascheinPositionDao;
		private readonly ITageslieferscheinDao _tageslieferscheinDao;
		private readonly ITageslieferscheinMatchDao _tageslieferscheinMatchDao;
		private readonly IGutschriftDao _gutschriftDao;
		private readonly IRechnungDao _rechnungDao;
		private readonly IRechnungMatchDao _rechnungMatchDao;
		private readonly IAlphascheinService _alphascheinService;
		private readonly ITageslieferscheinService _tageslieferscheinService;
		private readonly IGutschriftService _gutschriftService;
		private readonly IRechnungService _rechnungService;
		private readonly IEinstellungenService _einstellungenService;
		/// <summary>
		/// Used only to resolve an IDocumentHelperService per call, with a "typ" override matching
		/// the kind of linked record the files are attached to.
		/// </summary>
		private readonly IUnityContainer _container;

		public BelegService(ILogger logger, ITransactionManagerSingleDS txManager, IBelegDao belegDao,
			IDokumentDao dokumentDao, IAlphascheinDao alphascheinDao, IAlphascheinPositionDao alphascheinPositionDao,
			ITageslieferscheinDao tageslieferscheinDao, ITageslieferscheinMatchDao tageslieferscheinMatchDao,
			IGutschriftDao gutschriftDao, IRechnungDao rechnungDao, IRechnungMatchDao rechnungMatchDao,
			IAlphascheinService alphascheinService, ITageslieferscheinService tageslieferscheinService,
			IGutschriftService gutschriftService, IRechnungService rechnungService,
			IEinstellungenService einstellungenService, IUnityContainer container)
		{
			// Every dependency is checked for null, so a missing registration fails when the
			// service is constructed, not on first use.
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
			_belegDao = belegDao ?? throw new ArgumentNullException(nameof(belegDao));
			_dokumentDao = dokumentDao ?? throw new ArgumentNullException(nameof(dokumentDao));
			_alphascheinDao = alphascheinDao ?? throw new ArgumentNullException(nameof(alphascheinDao));
			_alphascheinPositionDao = alphascheinPositionDao ??
									  throw new ArgumentNullException(nameof(alphascheinPositionDao));
			_tageslieferscheinDao = tageslieferscheinDao ??
									throw new ArgumentNullException(nameof(tageslieferscheinDao));
			_tageslieferscheinMatchDao = tageslieferscheinMatchDao ??
										 throw new ArgumentNullException(nameof(tageslieferscheinMatchDao));
			_gutschriftDao = gutschriftDao ?? throw new ArgumentNullException(nameof(gutschriftDao));
			_rechnungDao = rechnungDao ?? throw new ArgumentNullException(nameof(rechnungDao));
			_rechnungMatchDao = rechnungMatchDao ?? throw new ArgumentNullException(nameof(rechnungMatchDao));
			_alphascheinService = alphascheinService ?? throw new ArgumentNullException(nameof(alphascheinService));
			_tageslieferscheinService = tageslieferscheinService ??
										throw new ArgumentNullException(nameof(tageslieferscheinService));
			_gutschriftService = gutschriftService ?? throw new ArgumentNullException(nameof(gutschriftService));
			_rechnungService = rechnungService ?? throw new ArgumentNullException(nameof(rechnungService));
			_einstellungenService =
				einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
			_container = container ?? throw new ArgumentNullException(nameof(container));
		}

		#region CreateBelegFor*

		public BelegPoco CreateBelegForLieferschein(ArchiveTreeModel archiveTreeModel, AlphascheinPoco lieferschein)
		{
			// Inserted at once with no transaction of its own, so it joins whatever transaction
			// the caller has open; the node is the supplier's Lieferschein child in the given tree
			// model.
			var result = new BelegPoco
			{
				Zeitpunkt = DateTime.Now,
				Alphaschein = lieferschein,
				Bezeichnung = lieferschein.Belegnummer,
				Belegdatum = lieferschein.Belegdatum,
				ArchiveNode = archiveTreeModel.GetRekoChildForType(lieferschein.RekoLieferant,
					ArchiveNodeTyp.Lieferschein)
			};

			_belegDao.Insert(result);
			return result;
		}

		public BelegPoco CreateBelegForLieferscheinZusatzbeleg(ArchiveTreeModel archiveTreeModel,
			AlphascheinPoco lieferschein, ArchiveNodeTyp typ)
		{
			// Delegates to the overload below using the Lieferschein's supplier node, number and
			// date; the Lieferschein itself is not linked to the new Beleg.
			return CreateBelegForLieferscheinZusatzbeleg(archiveTreeModel
				, lieferschein.RekoLieferant
				, lieferschein.Belegnummer
				, lieferschein.Belegdatum
				, typ
			);
		}

		public BelegPoco CreateBelegForLieferscheinZusatzbeleg(ArchiveTreeModel archiveTreeModel, ArchiveNodePoco rekoLieferant, string belegnummer,
			DateTime belegdatum, ArchiveNodeTyp typ)
		{
			// Carries only number and date with no linked record; the caller's typ alone decides
			// which of the supplier's child nodes receives it.
			var result = new BelegPoco
			{
				Zeitpunkt = DateTime.Now,
				Bezeichnung = belegnummer,
				Belegdatum = belegdatum,
				ArchiveNode = archiveTreeModel.GetRekoChildForType(rekoLieferant, typ)
			};

			_belegDao.Insert(result);

			return result;
		}

		public BelegPoco CreateBelegForSammelLieferschein(ArchiveTreeModel archiveTreeModel,
			TageslieferscheinPoco sammelLieferschein)
		{
			ArchiveNodeTyp typ;
			// Example: Invoiced goes to the supplier's Rechnung node, the other four listed types
			// go to SammelLieferschein, and any other value throws before anything is inserted.
			switch (sammelLieferschein.Typ)
			{
				case TageslieferscheinTyp.Expected:
				case TageslieferscheinTyp.Received:
				case TageslieferscheinTyp.InvoicePosition:
				case TageslieferscheinTyp.Manual:
					typ = ArchiveNodeTyp.SammelLieferschein;
					break;
				case TageslieferscheinTyp.Invoiced:
					typ = ArchiveNodeTyp.Rechnung;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			var result = new BelegPoco
			{
				Zeitpunkt = DateTime.Now,
				Tageslieferschein = sammelLieferschein,
				Bezeichnung = sammelLieferschein.Belegnummer,
				Belegdatum = sammelLieferschein.Belegdatum,
				ArchiveNode = archiveTreeModel.GetRekoChildForType(sammelLieferschein.RekoLieferant, typ)
			};

			_belegDao.Insert(result);
			return result;
		}

		public BelegPoco CreateBelegForGutschrift(ArchiveTreeModel archiveTreeModel,
			GutschriftPoco gutschrift)
		{
			ArchiveNodeTyp typ;
			// The Received, InvoicePosition and Manual variants collapse into two nodes:
			// Gutschrift* types go to the Gutschrift node and Lastschrift* types to the
			// Lastschrift node; any other value throws before the insert.
			switch (gutschrift.Typ)
			{
				case GutschriftTyp.GutschriftReceived:
				case GutschriftTyp.GutschriftInvoicePosition:
				case GutschriftTyp.GutschriftManual:
					typ = ArchiveNodeTyp.Gutschrift;
					break;
				case GutschriftTyp.LastschriftReceived:
				case GutschriftTyp.LastschriftInvoicePosition:
				case GutschriftTyp.LastschriftManual:
					typ = ArchiveNodeTyp.Lastschrift;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			var result = new BelegPoco
			{
				Zeitpunkt = DateTime.Now,
				Gutschrift = gutschrift,
				Bezeichnung = gutschrift.Belegnummer,
				Belegdatum = gutschrift.Belegdatum,
				ArchiveNode = archiveTreeModel.GetRekoChildForType(gutschrift.RekoLieferant, typ)
			};

			_belegDao.Insert(result);
			return result;
		}
		
		public BelegPoco CreateBelegForRechnung(ArchiveTreeModel archiveTreeModel,
			RechnungPoco rechnung)
		{
			// Unlike the Sammellieferschein case there is no type switch; every Rechnung lands in
			// the supplier's Rechnung node.
			var result = new BelegPoco
			{
				Zeitpunkt = DateTime.Now,
				Rechnung = rechnung,
				Bezeichnung = rechnung.Belegnummer,
				Belegdatum = rechnung.Belegdatum,
				ArchiveNode = archiveTreeModel.GetRekoChildForType(rechnung.RekoLieferant, ArchiveNodeTyp.Rechnung)
			};

			_belegDao.Insert(result);
			return result;
		}
		#endregion

		#region AddOblezaDokumentFromEPharmGh
		public DokumentPoco AddEPharmGhDokumentToBeleg(BelegPoco beleg, EPharmGhDocumentTyp documentType, string documentRef, string supplierBranch)
		{
			// Stores only the EPharmGh reference, type and supplier branch with no OblezaDokument;
			// Typ is always the literal "PDF" and the row is inserted immediately.
			var newDocumentPoco = new DokumentPoco
			{
				Beleg = beleg,
				Typ = "PDF",
				Zeitpunkt = DateTime.Now,
				EPharmGhDocumentType = documentType,
				EPharmGhDocumentRef = documentRef,
				EPharmGhSupplierBranch = supplierBranch
			};
			_dokumentDao.Insert(newDocumentPoco);
			return newDocumentPoco;
		}
		#endregion

		#region AddOblezaDokumentToBeleg
		public DokumentPoco AddOblezaDokumentToBeleg(BelegPoco beleg, OblezaDokumentPoco oblezaDokument)
		{
			// Links an existing OblezaDokument to the Beleg as a new document row, also typed
			// "PDF".
			var newDocumentPoco = new DokumentPoco
			{
				Beleg = beleg,
				OblezaDokument = oblezaDokument,
				Typ = "PDF",
				Zeitpunkt = DateTime.Now
			};

			_dokumentDao.Insert(newDocumentPoco);
			return newDocumentPoco;
		}

		#endregion

		#region CreateBelegAndReko*

		public AlphascheinPoco CreateBelegAndLieferschein(BelegPoco beleg, List<DocumentAttached> files = null)
		{
			try
			{
				// Methode muss in einer EINZELNEN Transaktion ablaufen, da wir alte, von uns generierte Belege erkennen
				// müssen, und dafür einzelne Belege auf Grund der abgeleiteten Werte löschen müssen. In einer großen
				// Transaktion würde das nicht gehen, weil die anderen Datensätze noch nicht erstellt sind.
				_txManager.BeginTransaction();

				// The service receives the not-yet-inserted Beleg and builds the Lieferschein from
				// it; the Beleg is then pointed at the new record so the insert below stores that
				// link.
				var newLieferschein = _alphascheinService.CreateLieferscheinForBeleg(beleg);

				// Bemerkung is stored as null; SyncBelegFromRekoBeleg later fills it from the
				// linked record's release remark.
				beleg.Bemerkung = null;
				beleg.Zeitpunkt = DateTime.Now;
				beleg.Alphaschein = newLieferschein;

				_belegDao.Insert(beleg);

				// The null-conditional makes both a null list and an empty list skip attaching;
				// the same list is passed as both file arguments.
				if (files?.Count > 0) 
				{
					_container.Resolve<IDocumentHelperService>(
							new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Alphaschein))
						.AddDocument(files, files, newLieferschein);
				}

				_txManager.CommitTransaction();
				return newLieferschein;
			}
			catch (Exception ex)
			{
				// Unlike the sibling methods, this catch logs the Beleg's Bezeichnung and rolls
				// back without first checking for an open transaction.
				_logger.LogError(ex, "Fehler beim Erstellen des Beleges {0}.", beleg.Bezeichnung);
				_txManager.RollbackTransaction();
				throw;
			}
		}

		public TageslieferscheinPoco CreateBelegAndSammelLieferschein(BelegPoco beleg, List<DocumentAttached> files = null)
		{
			try
			{
				// Methode muss in einer EINZELNEN Transaktion ablaufen, da wir alte, von uns generierte Belege erkennen
				// müssen, und dafür einzelne Belege auf Grund der abgeleiteten Werte löschen müssen. In einer großen
				// Transaktion würde das nicht gehen, weil die anderen Datensätze noch nicht erstellt sind.
				_txManager.BeginTransaction();

				// Same sequence as CreateBelegAndLieferschein: create the linked
				// Sammellieferschein, link it, insert the Beleg, attach files, commit.
				var newLieferschein = _tageslieferscheinService.CreateSammellieferscheinForBeleg(beleg);

				beleg.Bemerkung = null;
				beleg.Zeitpunkt = DateTime.Now;
				beleg.Tageslieferschein = newLieferschein;

				_belegDao.Insert(beleg);

				if (files?.Count > 0)
				{
					_container.Resolve<IDocumentHelperService>(new ParameterOverride("typ",
							DocumentHelperService.ZuordnungsTyp.Tageslieferschein))
						.AddDocument(files, files, newLieferschein);
				}

				_txManager.CommitTransaction();
				return newLieferschein;
			}
			catch (Exception)
			{
				// Rolls back only when a transaction is open, so a failure in BeginTransaction
				// itself is rethrown without a second error from the rollback.
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		public RechnungPoco CreateBelegAndRechnung(BelegPoco beleg, List<DocumentAttached> files = null)
		{
			try
			{
				_txManager.BeginTransaction();

				// Same sequence for a Rechnung: the service builds it from the Beleg before the
				// Beleg is inserted with the link.
				var newRechnung = _rechnungService.CreateRechnungForBeleg(beleg);

				beleg.Bemerkung = null;
				beleg.Zeitpunkt = DateTime.Now;
				beleg.Rechnung = newRechnung;

				_belegDao.Insert(beleg);

				if (files?.Count > 0)
				{
				    _container.Resolve<IDocumentHelperService>(new ParameterOverride("typ",
							DocumentHelperService.ZuordnungsTyp.Rechnung))
						.AddDocument(files, files, newRechnung);
				}

				_txManager.CommitTransaction();
				return newRechnung;
			}
			catch (Exception)
			{
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		public GutschriftPoco CreateBelegAndGutschrift(BelegPoco beleg, List<DocumentAttached> files = null)
		{
			// Manual Gutschrift; CreateBelegForGutschrift would place this type under the
			// Gutschrift node.
			return CreateBelegAndGutschriftLastschriftInternal(beleg, GutschriftTyp.GutschriftManual, files);
		}

		public GutschriftPoco CreateBelegAndLastschrift(BelegPoco beleg, List<DocumentAttached> files = null)
		{
			// Manual Lastschrift, which maps to the Lastschrift node.
			return CreateBelegAndGutschriftLastschriftInternal(beleg, GutschriftTyp.LastschriftManual, files);
		}

		private GutschriftPoco CreateBelegAndGutschriftLastschriftInternal(BelegPoco beleg, GutschriftTyp gutschriftTyp, List<DocumentAttached> files = null)
		{
			try
			{
				_txManager.BeginTransaction();

				// The only difference between Gutschrift and Lastschrift is the GutschriftTyp
				// handed to the service; the Beleg side is identical.
				GutschriftPoco newGutschrift = _gutschriftService.CreateGutschriftForBeleg(beleg, gutschriftTyp);

				beleg.Bemerkung = null;
				beleg.Zeitpunkt = DateTime.Now;
				beleg.Gutschrift = newGutschrift;

				_belegDao.Insert(beleg);

			    if (files?.Count > 0)
			    {
					_container.Resolve<IDocumentHelperService>(new ParameterOverride("typ",
							DocumentHelperService.ZuordnungsTyp.Gutschrift))
						.AddDocument(files, files, newGutschrift);
				}

				_txManager.CommitTransaction();
				
				return newGutschrift;
			}
			catch (Exception)
			{
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}
		#endregion

		#region UpdateBelegAndReko*
		/// <summary>
		/// Copies values from the first linked record into the Beleg in memory only; nothing is
		/// saved, and a Beleg with no link is left unchanged.
		/// </summary>
		public void SyncBelegFromRekoBeleg(BelegPoco beleg)
		{
			if (beleg.Alphaschein != null)
			{
				beleg.BelegWert = beleg.Alphaschein.Wert;
				beleg.BelegWertRechnung = beleg.Alphaschein.WertRechnung;
				beleg.BelegMenge = beleg.Alphaschein.Menge;
				beleg.AnzahlPositionen = beleg.Alphaschein.Pos;
				beleg.Bemerkung = beleg.Alphaschein.FreigabeBemerkung;
				// Only Alphaschein and Gutschrift set BelegFakturiert; for the other two types the
				// previous value stays.
				beleg.BelegFakturiert = beleg.Alphaschein.LieferscheinIstRechnung;
			}
			else if (beleg.Tageslieferschein != null)
			{
				beleg.BelegWert = beleg.Tageslieferschein.Wert;
				beleg.Bemerkung = beleg.Tageslieferschein.FreigabeBemerkung;
			}
			else if (beleg.Gutschrift != null)
			{
				beleg.BelegWert = beleg.Gutschrift.Wert;
				beleg.BelegFakturiert = beleg.Gutschrift.Fakturiert;
				// A Gutschrift takes its remark from its own Alphaschein, so the Bemerkung becomes
				// null when that Alphaschein is missing.
				beleg.Bemerkung = beleg.Gutschrift.Alphaschein?.FreigabeBemerkung;
			}
			else if (beleg.Rechnung != null)
			{
				beleg.BelegWert = beleg.Rechnung.Wert;
				beleg.Bemerkung = beleg.Rechnung.FreigabeBemerkung;
			}
		}

		public void UpdateBelegAndRekoBeleg(BelegPoco beleg)
		{
			try
			{
				_txManager.BeginTransaction();

				// Only the first linked record in the fixed order is updated; with no link only
				// the Beleg row itself is written.
				if (beleg.Alphaschein != null)
				{
					_alphascheinService.UpdateLieferscheinForBeleg(beleg);
				}
				else if (beleg.Tageslieferschein != null)
				{
					_tageslieferscheinService.UpdateSammellieferscheinForBeleg(beleg);
				}
				else if (beleg.Gutschrift != null)
				{
					_gutschriftService.UpdateGutschriftForBeleg(beleg);
				}
				else if (beleg.Rechnung != null)
				{
					_rechnungService.UpdateRechnungForBeleg(beleg);
				}

				// As in the create methods, the stored Beleg gets a null Bemerkung and a fresh
				// timestamp after the linked record has been updated.
				beleg.Bemerkung = null;
				beleg.Zeitpunkt = DateTime.Now;
				_belegDao.Update(beleg);

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		/// <summary>
		/// from and to are two instances of the same Beleg row: from still holds the old links, to
		/// carries the new state, such as a changed archive node.
		/// </summary>
		public void TransferBelegAndRekoBeleg(BelegPoco from, BelegPoco to)
		{
			if (from == null) throw new ArgumentNullException(nameof(from));
			if (to == null) throw new ArgumentNullException(nameof(to));
			if (!from.EqualsKey(to))
				throw new ArgumentException(
					$"Die Parameterbelege müssen auf den Beleg mit der gleichen Id zeigen! from={from.Id} to={to.Id}");
			// An Id of 0 means the Beleg was never inserted, so there would be no stored row to
			// re-link.
			if (from.Id == 0 || to.Id == 0) throw new ArgumentException("Der Beleg muss schon in der Datenbank vorhanden sein!");

			try
			{
				_txManager.BeginTransaction();

				// All four links are cleared first so that at most one is set after the switch.
				to.Alphaschein = null;
				to.Tageslieferschein = null;
				to.Gutschrift = null;
				to.Rechnung = null;

				// The archive node type of to decides which kind of linked record is created; for
				// example a Beleg moved to a Gutschrift node gets a new manual Gutschrift.
				switch (to.ArchiveNode.Typ)
				{
					case ArchiveNodeTyp.Lieferschein:
						to.Alphaschein = _alphascheinService.CreateLieferscheinForBeleg(to);
						break;
					case ArchiveNodeTyp.SammelLieferschein:
						to.Tageslieferschein = _tageslieferscheinService.CreateSammellieferscheinForBeleg(to);
						break;
					case ArchiveNodeTyp.Lastschrift:
						to.Gutschrift = _gutschriftService.CreateGutschriftForBeleg(to, GutschriftTyp.LastschriftManual);
						break;
					case ArchiveNodeTyp.Gutschrift:
						to.Gutschrift = _gutschriftService.CreateGutschriftForBeleg(to, GutschriftTyp.GutschriftManual);
						break;
					case ArchiveNodeTyp.Rechnung:
						to.Rechnung = _rechnungService.CreateRechnungForBeleg(to);
						break;
					default:
						// Nothing done
						LoggerHelper.LogUnexpectedValue(to.ArchiveNode.Typ, "Typ nicht für Beleg erlaubt.");
						break;
				}

				to.Zeitpunkt = DateTime.Now;
				_belegDao.Update(to);

				// The old linked record, reached through from, is deleted only after the new one
				// exists and the Beleg is saved; true marks the delete as part of a relocation.
				DeleteRekoBelegForBeleg(from, true);

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		public void DeleteBelegAndRekoBeleg(BelegPoco beleg)
		{
			try
			{
				_txManager.BeginTransaction();

				// Soft delete: the row stays and only IsDeleted is set.
				beleg.IsDeleted = true;
				_belegDao.Update(beleg);
				// zugehörige Dokumente auf gelöscht setzen
				foreach (var altDokument in _dokumentDao.FindByFKeyBeleg(beleg, false))
				{
					altDokument.IstGeloescht = true;
					_dokumentDao.Update(altDokument);
				}

				// false tells the service this is a real deletion, not a relocation as in
				// TransferBelegAndRekoBeleg.
				DeleteRekoBelegForBeleg(beleg, false);

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		/// <summary>
		/// Uses the same precedence as the update and sync methods; a Beleg with no link triggers
		/// no delete.
		/// </summary>
		private void DeleteRekoBelegForBeleg(BelegPoco beleg, bool forBelegRelocation)
		{
			if (beleg.Alphaschein != null)
				_alphascheinService.DeleteLieferscheinForBeleg(beleg, forBelegRelocation);
			else if (beleg.Tageslieferschein != null)
				_tageslieferscheinService.DeleteSammellieferscheinForBeleg(beleg, forBelegRelocation);
			else if (beleg.Gutschrift != null)
				_gutschriftService.DeleteGutschriftForBeleg(beleg, forBelegRelocation);
			else if (beleg.Rechnung != null)
				_rechnungService.DeleteRechnungForBeleg(beleg, forBelegRelocation);
		}

		public void MoveBelegAndRekoBeleg(ICollection<BelegPoco> belege, ArchiveNodePoco newRekoLieferant,
			ArchiveNodeTyp belegTyp)
		{
			// The target supplier's node set is looked up before any transaction starts, so a
			// rejected move leaves nothing open.
			_einstellungenService.GetArchiveTreeModel(false).RekoLiefNodes.TryGetValue(newRekoLieferant,
				out var liferantereko);
			// The move is refused if the supplier has no node set or if its node for the requested
			// type is not active, for example an inactive Rechnung node.
			if (liferantereko == null || liferantereko[belegTyp].AktivStatusCoerced !=
				ArchiveNodeAktivStatus.Aktiv)
				throw new ArgumentException(
					$"Zu Lieferant '{newRekoLieferant}' können keine Belege vom Typ {belegTyp} verschoben werden.");

			try
			{
				_txManager.BeginTransaction();

				foreach (var beleg in belege)
				{
					// Every Beleg gets the same target node; UpdateBelegAndRekoBeleg then begins
					// and commits its own transaction while this outer one is still open.
					beleg.ArchiveNode = liferantereko[belegTyp];
					UpdateBelegAndRekoBeleg(beleg);
				}

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				// A failure on any Beleg rolls back the outer transaction and rethrows.
				if (_txManager.GetCurrentTransaction() != null)
				{
					_txManager.RollbackTransaction();
				}

				throw;
			}
		}

		#endregion

		#region GetBelegFor*
		public BelegPoco GetBelegForLieferschein(AlphascheinPoco poco)
		{
			// SingleOrDefault returns null when no Beleg references the record and throws when
			// more than one does.
			return _belegDao.FindByFKeyAlphaschein(poco, false).SingleOrDefault();
		}

		public BelegPoco GetBelegForSammelLieferschein(TageslieferscheinPoco poco)
		{
			return _belegDao.FindByFKeyTageslieferschein(poco, false).SingleOrDefault();
		}

		public BelegPoco GetBelegForRechnung(RechnungPoco poco)
		{
			return _belegDao.FindByFKeyRechnung(poco, false).SingleOrDefault();	
		}

		public BelegPoco GetBelegForGutschrift(GutschriftPoco poco)
		{
			return _belegDao.FindByFKeyGutschrift(poco, false).SingleOrDefault();	
		}
		#endregion

		#region CopyDok*
		public void CopyDokumenteForBeleg(BelegPoco quelle, BelegPoco ziel)
		{
			// Runs without its own transaction, so it relies on the caller's transaction if one is
			// needed.
			var dokumente = _dokumentDao.FindByFKeyBeleg(quelle, false);
			foreach (var dokument in dokumente)
			{
				// Each document is copied and then re-pointed to ziel, so the source documents
				// stay attached to quelle and new rows are inserted.
				var newDocument = dokument.Copy();
				newDocument.Beleg = ziel;
				_dokumentDao.Insert(newDocument);
			}
		}
		#endregion

		#region ReadAllBelege
		public ICollection<BelegPoco> ReadAllBelege()
		{
			// Returns whatever the DAO's eager read delivers, with no filtering in this method.
			return _belegDao.ReadAllEager();
		}
		#endregion
	}
}
