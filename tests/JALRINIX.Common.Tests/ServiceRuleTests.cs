using System;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class ServiceRuleTests
    {
        [Fact]
        public void Currency_rounds_half_cents_away_from_zero()
        {
            using (var c = new ServiceContainer())
            {
                var currency = c.Resolve<ICurrencyService>();
                Assert.Equal(2.35m, currency.Round(2.345m));
                Assert.Equal(-2.35m, currency.Round(-2.345m));
                Assert.Equal(2.34m, currency.Round(2.3449m));
            }
        }

        [Theory]
        [InlineData(3, 0, true)]     // after midnight, before 06:45
        [InlineData(6, 45, false)]   // the end of the night is already day
        [InlineData(12, 0, false)]
        [InlineData(22, 45, true)]   // the start of the night counts as night
        [InlineData(23, 30, true)]
        public void Night_mode_runs_from_22_45_to_06_45(int hour, int minute, bool expected)
        {
            using (var c = new ServiceContainer())
            {
                c.Clock.Override(new DateTime(2026, 3, 10, hour, minute, 0));
                Assert.Equal(expected, c.Resolve<IEinstellungenService>().IsNachtmodus);
            }
        }

        private static AlphascheinPositionPoco Position(decimal menge, decimal matchesMenge, decimal nettoWert, decimal matchesWert)
            => new AlphascheinPositionPoco { Menge = menge, Matches_Menge = matchesMenge, NettoWert = nettoWert, Matches_Wert = matchesWert };

        [Fact]
        public void Evidenz_proposal_follows_the_match_difference()
        {
            using (var c = new ServiceContainer())
            {
                var service = c.Resolve<IAlphascheinService>();
                var reko = new ArchiveNodePoco { Id = 1, Typ = ArchiveNodeTyp.RekoLieferantNode };

                // Fewer goods received than delivered: redeliver the missing whole quantity.
                var (shortfall, _) = service.GetEvidenzVorschlag(Position(10, 7, 100, 70), reko);
                Assert.Equal(EvidenzArt.Nachlieferung, shortfall.Art);
                Assert.Equal(3m, shortfall.Menge);

                // More goods received than delivered: return the surplus.
                var (surplus, _) = service.GetEvidenzVorschlag(Position(5, 7, 50, 70), reko);
                Assert.Equal(EvidenzArt.Retoure, surplus.Art);
                Assert.Equal(2m, surplus.Menge);

                // Same quantity, matched value higher: debit the difference in cents.
                var (debit, _) = service.GetEvidenzVorschlag(Position(4, 4, 100m, 120.004m), reko);
                Assert.Equal(EvidenzArt.Lastschrift, debit.Art);
                Assert.Equal(20.00m, debit.Betrag);

                // A fractional quantity difference is settled by value: credit.
                var (credit, _) = service.GetEvidenzVorschlag(Position(10, 7.5m, 100m, 80m), reko);
                Assert.Equal(EvidenzArt.Gutschrift, credit.Art);
                Assert.Equal(20m, credit.Betrag);

                // Less than half a cent apart: nothing to claim.
                var (none, _) = service.GetEvidenzVorschlag(Position(4, 4, 100m, 100.004m), reko);
                Assert.Null(none);
            }
        }

        [Fact]
        public void Disabling_the_webservices_turns_off_one_left_on_alone()
        {
            using (var c = new ServiceContainer())
            {
                // The SAP jobs switch off only the SAP fetch after an error.
                c.Source.EinstellungenPocos.Add(new EinstellungenPoco { Id = 1, Channel = "Test", ApothekenName = "", Ort = "", Strasse = "", SapWebserviceActive = false, ErpWebserviceActive = true });

                c.Resolve<IEinstellungenService>().DisableWebservice();

                Assert.False(c.Resolve<IEinstellungenService>().GetEinstellungen().ErpWebserviceActive);
            }
        }

        [Fact]
        public void An_unmatched_credit_note_gets_a_proposal_for_its_whole_value()
        {
            using (var c = new ServiceContainer())
            {
                var gutschrift = new GutschriftPoco { Id = 1, Typ = GutschriftTyp.GutschriftInvoicePosition, Wert = 30m, Matches_Wert = null };

                var vorschlag = Assert.Single(c.Resolve<IGutschriftService>().GetEvidenzen(gutschrift));

                Assert.Equal(EvidenzArt.Gutschrift, vorschlag.Art);
                Assert.Equal(30m, vorschlag.Betrag);
            }
        }
    }
}
