using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.IAktionenServiceData;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class AktionenTests
    {
        /// <summary>
        /// One collective-discount contract with one position (AEP 10.00) and a cash discount of
        /// 5 % from 10 pieces and 10 % from 20 pieces, in one session.
        /// </summary>
        private static (AktionenSessionPoco session, KontraktPositionPoco kp) Setup(ServiceContainer c)
        {
            var session = new AktionenSessionPoco { Id = 1, Start = new DateTime(2026, 3, 1), Status = AktionenSessionStatus.Aktiv };
            var kontrakt = new KontraktPoco
            {
                Id = 1, ZuAktionenSession = session, SAPId = "K1", Bezeichnung = "Kontrakt",
                GueltigVon = new DateTime(2026, 1, 1), Periode = KontraktPeriodeEnum.Gueltigkeitszeitraum,
                Ueberweiser = KontraktUeberweiserEnum.NichtBeruecksichtigten, Auszahlung = KontraktAuszahlungEnum.Endabrechnung,
                Ueberschneidung = KontraktUeberschneidungEnum.BestOf,
            };
            var kp = new KontraktPositionPoco
            {
                Id = 1, ZuKontrakt = kontrakt, ZuAktionenSession = session, PZN = 1234567, Bezeichnung = "Artikel",
                GueltigVon = new DateTime(2026, 1, 1), AEP = 10.00m,
            };
            var kondition = new KonditionPoco
            {
                Id = 1, ZuKontraktPosition = kp, ZuAktionenSession = session, GueltigVon = new DateTime(2026, 1, 1), Rabattform = RabattformEnum.Barrabatt,
            };
            c.Source.AktionenSessionPocos.Add(session);
            c.Source.KontraktPocos.Add(kontrakt);
            c.Source.KontraktPositionPocos.Add(kp);
            c.Source.KonditionPocos.Add(kondition);
            c.Source.KonditionStaffelPocos.Add(new KonditionStaffelPoco { Id = 1, ZuKPKondition = kondition, ZuAktionenSession = session, Staffelmenge = 10, FaktorRabatt = 0.05m });
            c.Source.KonditionStaffelPocos.Add(new KonditionStaffelPoco { Id = 2, ZuKPKondition = kondition, ZuAktionenSession = session, Staffelmenge = 20, FaktorRabatt = 0.10m });
            return (session, kp);
        }

        [Theory]
        [InlineData(5, 0)]          // below the first tier: no discount
        [InlineData(15, 7.50)]      // 150.00 ordered at 5 %
        [InlineData(20, 20.00)]     // 200.00 ordered at 10 %
        public void Discount_for_an_order_follows_the_reached_tier(int menge, double expected)
        {
            using (var c = new ServiceContainer())
            {
                var (session, _) = Setup(c);
                var aktionen = c.Resolve<IAktionenService>();
                var model = aktionen.GetFullDataFor(session);
                var kp = model.Kontrakte.Single().KontraktPositionen.Single();
                kp.MengeBestellung = menge;

                var update = aktionen.CalculateRabatt(model);

                var geplant = update.ToAdd.Values.Single(r => r.MengeBestellung == menge);
                Assert.Equal((decimal)expected, geplant.RabattForKontrakt);
            }
        }

        [Fact]
        public void Ekf_weighs_the_discount_gained_by_ordering_up_to_the_next_tier_against_its_value()
        {
            using (var c = new ServiceContainer())
            {
                var (session, _) = Setup(c);
                var aktionen = c.Resolve<IAktionenService>();
                var model = aktionen.GetFullDataFor(session);
                var kp = model.Kontrakte.Single().KontraktPositionen.Single();
                // Discount gain to the power 1 over order value to the power 2; stock coverage
                // weighs 1.
                var einstellungen = new EinstellungenAktionenPoco { RSG = 1, RSE = 1, EWG = 1, EWE = 2, LRG = 1, LRE = 0, Absatzsteigerungsfaktor = 1, Bevorratungszeit = 30, FiktiveLagerreichweite = 30 };

                aktionen.CalculateEkf(session, model, einstellungen,
                    ImmutableDictionary<int, List<AbsatzstatistikPoco>>.Empty,
                    ImmutableDictionary<int, List<AktionenBestellInfoPoco>>.Empty,
                    ImmutableDictionary<int, (AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)>.Empty);

                // Ordering 10 pieces (100.00) reaches the 5 % tier: 5.00 / 100.00^2.
                Assert.Equal(0.0005m, kp.Ekf);
            }
        }

        [Fact]
        public void Storing_a_mixed_group_order_writes_each_position_its_share()
        {
            using (var c = new ServiceContainer())
            {
                var (session, kp1) = Setup(c);
                var kontrakt = kp1.ZuKontrakt;
                var mg = new MischgruppePoco { Id = 1, ZuKontrakt = kontrakt, ZuAktionenSession = session, Bezeichnung = "MG", GueltigVon = new DateTime(2026, 1, 1) };
                c.Source.MischgruppePocos.Add(mg);
                var mgKondition = new KonditionPoco { Id = 2, ZuMischgruppe = mg, ZuAktionenSession = session, GueltigVon = new DateTime(2026, 1, 1), Rabattform = RabattformEnum.Barrabatt };
                c.Source.KonditionPocos.Add(mgKondition);
                c.Source.KonditionStaffelPocos.Add(new KonditionStaffelPoco { Id = 3, ZuMGKondition = mgKondition, ZuAktionenSession = session, Staffelmenge = 10, FaktorRabatt = 0.05m });
                kp1.TeilVonMg = mg;
                // The first position still holds 10 pieces, as many as the group gets now.
                kp1.MengeBestellung = 10;
                var kp2 = new KontraktPositionPoco
                {
                    Id = 2, ZuKontrakt = kontrakt, ZuAktionenSession = session, PZN = 2345678, Bezeichnung = "Artikel 2",
                    GueltigVon = new DateTime(2026, 1, 1), AEP = 10.00m, TeilVonMg = mg,
                };
                c.Source.KontraktPositionPocos.Add(kp2);
                c.Source.KonditionPocos.Add(new KonditionPoco { Id = 3, ZuKontraktPosition = kp2, ZuAktionenSession = session, GueltigVon = new DateTime(2026, 1, 1), Rabattform = RabattformEnum.Barrabatt });
                var aktionen = c.Resolve<IAktionenService>();
                var model = aktionen.GetFullDataFor(session);
                aktionen.ApplyUpdate(aktionen.CalculateRabatt(model));

                aktionen.UpdateRabatt(model, model.Kontrakte.Single().Mischgruppen.Single(), 10, null, MgOrderDistribution.Einschreibung, true,
                    ImmutableDictionary<int, List<AbsatzstatistikPoco>>.Empty,
                    ImmutableDictionary<int, (AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)>.Empty);

                // Spread evenly: 5 pieces each.
                Assert.Equal(new[] { 5, 5 }, c.Source.KontraktPositionPocos.OrderBy(k => k.Id).Select(k => k.MengeBestellung));
            }
        }
    }
}
