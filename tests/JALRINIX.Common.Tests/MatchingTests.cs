using System;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class MatchingTests
    {
        /// <summary>
        /// The supplier nodes the matching looks up (wholesaler channels, other suppliers, recycle
        /// bin), each with its standard sub-folders, under one root.
        /// </summary>
        internal static void BuildArchiveTree(ServiceContainer c)
        {
            var id = 1;
            var root = new ArchiveNodePoco(null, "Archivwurzel", ArchiveNodeTyp.Node, ArchiveNodeAktivStatus.Aktiv) { Id = id++ };
            c.Source.ArchiveNodePocos.Add(root);
            var guids = new[] { ArchiveTreeService.GhOblezaGuid00, ArchiveTreeService.GhOblezaGuid10, ArchiveTreeService.GhOblezaGuid20,
                                ArchiveTreeService.GhOblezaGuid30, ArchiveTreeService.SonstLiefGuid, ArchiveTreeService.PapierkorbGuid };
            foreach (var guid in guids)
            {
                var config = RekoLieferantConfigPoco.CreateDefault();
                config.Id = id;
                if (guid == ArchiveTreeService.GhOblezaGuid00)
                    config.GHKennungen = "PHO10";
                c.Source.RekoLieferantConfigPocos.Add(config);
                var reko = new ArchiveNodePoco(root, "Lieferant " + id, ArchiveNodeTyp.RekoLieferantNode, ArchiveNodeAktivStatus.Aktiv, config, sortIndexRelative: id, systemGuid: guid.Guid) { Id = id++ };
                c.Source.ArchiveNodePocos.Add(reko);
                foreach (var sub in reko.CreateRekoSubNodes(false, false, false, false))
                {
                    sub.Id = id++;
                    c.Source.ArchiveNodePocos.Add(sub);
                }
            }
        }

        [Fact]
        public void Goods_receipt_is_matched_to_the_open_delivery_note_position_of_the_same_supplier_and_pzn()
        {
            using (var c = new ServiceContainer())
            {
                BuildArchiveTree(c);
                var reko = c.Resolve<IEinstellungenService>().GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);

                var alpha = new AlphascheinPoco { Id = 1, Typ = AlphascheinTyp.Received, Belegnummer = "A1", Belegdatum = new DateTime(2026, 3, 2), RekoLieferant = reko, Menge = 5, Wert = 50m };
                var alphaPos = new AlphascheinPositionPoco { Id = 1, Kopf = alpha, PosNr = 1, PosNrSAP = 1, PZN = 1234567, Menge = 5, NettoWert = 50m, NettoPreis = 10m, Typ = "" };
                var we = new WareneingangPoco { Id = 1, Vorgangsnummer = "V1", GHKennung = "PHO10", DatumErstellt = new DateTime(2026, 3, 3), WawiBearbeitetAm = new DateTime(2026, 3, 3), RekoLieferant = reko, Menge = 5, Wert = 50m };
                var wePos = new WareneingangPositionPoco { Id = 1, Kopf = we, PosNr = 1, PZN = 1234567, Menge = 5, Wert = 50m, NettoPreis = 10m };
                c.Source.AlphascheinPocos.Add(alpha);
                c.Source.AlphascheinPositionPocos.Add(alphaPos);
                c.Source.WareneingangPocos.Add(we);
                c.Source.WareneingangPositionPocos.Add(wePos);
                // The import leaves both sides as open, one-sided match entries.
                c.Source.AlphascheinMatchPocos.Add(new AlphascheinMatchPoco { Id = 1, Alphaschein = alpha, AlphascheinPosition = alphaPos, Menge = 5 });
                c.Source.AlphascheinMatchPocos.Add(new AlphascheinMatchPoco { Id = 2, WareneingangPosition = wePos, Menge = 5 });

                Assert.True(c.Resolve<IAlphascheinService>().PerformWareneingangMatching());

                var match = Assert.Single(c.Source.AlphascheinMatchPocos, m => m.AlphascheinPosition != null && m.WareneingangPosition != null);
                Assert.Equal(1, match.AlphascheinPosition.Id);
                Assert.Equal(1, match.WareneingangPosition.Id);
                Assert.Equal(5m, match.Menge);
            }
        }

        [Fact]
        public void A_zero_quantity_receipt_line_does_not_keep_the_other_receipt_lines_of_the_pzn_from_matching()
        {
            using (var c = new ServiceContainer())
            {
                BuildArchiveTree(c);
                var reko = c.Resolve<IEinstellungenService>().GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);

                var alpha = new AlphascheinPoco { Id = 1, Typ = AlphascheinTyp.Received, Belegnummer = "A1", Belegdatum = new DateTime(2026, 3, 2), RekoLieferant = reko, Menge = 5, Wert = 50m };
                var alphaPos = new AlphascheinPositionPoco { Id = 1, Kopf = alpha, PosNr = 1, PosNrSAP = 1, PZN = 1234567, Bezeichnung = "Artikel", Menge = 5, NettoWert = 50m, NettoPreis = 10m, Typ = "" };
                var we = new WareneingangPoco { Id = 1, Vorgangsnummer = "V1", GHKennung = "PHO10", DatumErstellt = new DateTime(2026, 3, 3), WawiBearbeitetAm = new DateTime(2026, 3, 3), RekoLieferant = reko, Menge = 5, Wert = 48m };
                // The goods came at another price than delivered, so only the plain quantity pass
                // can pair them; a receipt line of the same PZN with nothing received (value per
                // piece 0) sorts before the line that holds the goods.
                var weLeer = new WareneingangPositionPoco { Id = 1, Kopf = we, PosNr = 1, PZN = 1234567, Bezeichnung = "Artikel", Menge = 0, Wert = 0m, NettoPreis = 10m };
                var wePos = new WareneingangPositionPoco { Id = 2, Kopf = we, PosNr = 2, PZN = 1234567, Bezeichnung = "Artikel", Menge = 5, Wert = 48m, NettoPreis = 9.60m };
                c.Source.AlphascheinPocos.Add(alpha);
                c.Source.AlphascheinPositionPocos.Add(alphaPos);
                c.Source.WareneingangPocos.Add(we);
                c.Source.WareneingangPositionPocos.Add(weLeer);
                c.Source.WareneingangPositionPocos.Add(wePos);
                c.Source.AlphascheinMatchPocos.Add(new AlphascheinMatchPoco { Id = 1, Alphaschein = alpha, AlphascheinPosition = alphaPos, Menge = 5 });
                c.Source.AlphascheinMatchPocos.Add(new AlphascheinMatchPoco { Id = 2, WareneingangPosition = weLeer, Menge = 0 });
                c.Source.AlphascheinMatchPocos.Add(new AlphascheinMatchPoco { Id = 3, WareneingangPosition = wePos, Menge = 5 });

                Assert.True(c.Resolve<IAlphascheinService>().PerformWareneingangMatching());

                var match = Assert.Single(c.Source.AlphascheinMatchPocos, m => m.AlphascheinPosition != null && m.WareneingangPosition != null);
                Assert.Equal(2, match.WareneingangPosition.Id);
                Assert.Equal(5m, match.Menge);
            }
        }

        [Fact]
        public void Invoice_and_credit_note_searches_keep_to_the_types_and_the_date_range()
        {
            using (var c = new ServiceContainer())
            {
                var alpha = new AlphascheinPoco { Id = 1 };
                c.Source.GutschriftPocos.Add(new GutschriftPoco { Id = 1, Belegnummer = "G1", Belegdatum = new DateTime(2026, 1, 5), Typ = GutschriftTyp.GutschriftReceived, Alphaschein = alpha });
                c.Source.GutschriftPocos.Add(new GutschriftPoco { Id = 2, Belegnummer = "G1", Belegdatum = new DateTime(2026, 3, 5), Typ = GutschriftTyp.GutschriftReceived, Alphaschein = alpha });
                c.Source.RechnungPocos.Add(new RechnungPoco { Id = 1, Belegnummer = "R1", Belegdatum = new DateTime(2026, 3, 5), Typ = RechnungTyp.Invoiced });
                c.Source.RechnungPocos.Add(new RechnungPoco { Id = 2, Belegnummer = "R2", Belegdatum = new DateTime(2026, 3, 5), Typ = RechnungTyp.Manual });
                c.Source.RechnungPocos.Add(new RechnungPoco { Id = 3, Belegnummer = "R3", Belegdatum = new DateTime(2026, 1, 5), Typ = RechnungTyp.Invoiced });

                var gutschrift = Assert.Single(c.Resolve<IGutschriftDao>().FindByBelegnummer("G1", new[] { GutschriftTyp.GutschriftReceived }, null, new DateTime(2026, 3, 1), null));
                Assert.Equal(2, gutschrift.Id);
                var rechnung = Assert.Single(c.Resolve<IRechnungDao>().FindEager(null, new[] { RechnungTyp.Invoiced }, null, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), null));
                Assert.Equal(1, rechnung.Id);
            }
        }
    }
}
