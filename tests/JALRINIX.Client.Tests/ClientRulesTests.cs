using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.StartPage;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Xunit;

namespace JALRINIX.Client.Tests
{
    public class ClientRulesTests
    {
        /// <summary>
        /// A start page module button opens its screen only with the feature on and a logged-in
        /// user who has access.
        /// </summary>
        [Fact]
        public async Task ModulButtonOpensOnlyWithFeatureAndAccess()
        {
            int opened = 0;
            var button = new ModulButtonViewModel(() => { opened++; return Task.CompletedTask; })
            {
                IsFeatureEnabled = true,
                HasAccessFunc = u => u.IstSuperuser,
            };

            Assert.False(button.OpenCommand.CanExecute());
            button.User = new UserPoco { IstSuperuser = false };
            Assert.False(button.OpenCommand.CanExecute());
            button.User = new UserPoco { IstSuperuser = true };
            Assert.True(button.OpenCommand.CanExecute());
            button.IsFeatureEnabled = false;
            Assert.False(button.OpenCommand.CanExecute());

            button.IsFeatureEnabled = true;
            await button.OpenCommand.ExecuteAsync();
            Assert.Equal(1, opened);
        }

        /// <summary>
        /// Workstation settings: the first launch is the one before a zoom was saved, the window
        /// and theme come back as saved, and an unknown theme falls back to the light one.
        /// </summary>
        [Fact]
        public void LocalSettingsRoundTripAndDefaults()
        {
            var settings = new LocalSettingsService("Software\\JALRINIX.Client.Tests\\" + Guid.NewGuid().ToString("N"));

            Assert.True(settings.IsFirstLaunch);
            Assert.Equal(GuiThemeEnum.Light, settings.LoadArbeitsplatzEinstellungen().RechnungskontrolleTheme);

            settings.Zoom = 0.9;
            settings.LaunchMaximized = true;
            settings.StartupWindowPosition = new System.Windows.Rect(10, 20, 800, 600);
            settings.SaveArbeitsplatzEinstellungen(new EinstellungenLokalPoco { RechnungskontrolleTheme = GuiThemeEnum.Dark });

            Assert.False(settings.IsFirstLaunch);
            Assert.Equal(0.9, settings.Zoom);
            Assert.True(settings.LaunchMaximized);
            Assert.Equal(new System.Windows.Rect(10, 20, 800, 600), settings.StartupWindowPosition);
            Assert.Equal(GuiThemeEnum.Dark, settings.LoadArbeitsplatzEinstellungen().RechnungskontrolleTheme);

            settings.SaveArbeitsplatzEinstellungen(new EinstellungenLokalPoco { RechnungskontrolleTheme = (GuiThemeEnum)99 });
            Assert.Equal(GuiThemeEnum.Light, settings.LoadArbeitsplatzEinstellungen().RechnungskontrolleTheme);
        }

        /// <summary>
        /// Tiers pointing to the same condition (by key) share one condition view model, and the
        /// position condition wins over the group condition only in KpThenMg.
        /// </summary>
        [Fact]
        public void KonditionStaffelnShareConditionsByKey()
        {
            var mgKondition = new KonditionPoco { Id = 7 };
            var kpKondition = new KonditionPoco { Id = 8 };
            var map = new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer);
            var kpMap = new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer);

            var a = new KonditionStaffelVM(new KonditionStaffelPoco { Id = 1, ZuMGKondition = mgKondition, ZuKPKondition = kpKondition }, (KontraktPositionVM)null, map, kpMap);
            var b = new KonditionStaffelVM(new KonditionStaffelPoco { Id = 2, ZuMGKondition = new KonditionPoco { Id = 7 } }, (KontraktPositionVM)null, map, kpMap);

            Assert.Same(a.ZuMGKondition, b.ZuMGKondition);
            Assert.Same(a.ZuKPKondition, a.KpThenMgKondition);
            Assert.Same(a.ZuMGKondition, a.MgThenKpKondition);
            Assert.Same(b.ZuMGKondition, b.KpThenMgKondition);
        }

        /// <summary>
        /// An enrolled tier whose enrolment starts tomorrow gets a projection, as on its first
        /// day, instead of dividing by zero days.
        /// </summary>
        [Fact]
        public void EnrolmentStartingTomorrowProjectsAsOnItsFirstDay()
        {
            var kondition = new KonditionPoco { Id = 7, EinschreiberVon = DateTime.Today.AddDays(1), EinschreiberBis = DateTime.Today.AddDays(10) };
            var staffel = new KonditionStaffelVM(new KonditionStaffelPoco { Id = 1, ZuMGKondition = kondition, ZuKPKondition = kondition }, (KontraktPositionVM)null,
                new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer), new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer));

            var disp = new KonditionenViewModel.StaffelDispVM(staffel, new RabattGeplant(5, 0m, 0m, null, null, 0), null);

            Assert.Equal(50, disp.PrognoseSession);
        }

        /// <summary>
        /// A return match without a position line is locked once its expected obligation was
        /// settled by another return.
        /// </summary>
        [Fact]
        public void MatchOfEvidenzSettledByAnotherReturnIsLocked()
        {
            var evidenz = new EvidenzPoco { Id = 1, Art = EvidenzArt.Gutschrift, Menge = 1, ErledigtAm = DateTime.Today, ErledigtDurchEvidenz = new EvidenzPoco { Id = 3 } };
            var match = new EvidenzMatchVM(new EvidenzMatchPoco { Evidenz = evidenz, EvidenzRetoure = new EvidenzPoco { Id = 2, Art = EvidenzArt.Retoure, Menge = 1 } });

            Assert.False(match.IsOKEnabled);
        }

        /// <summary>
        /// A tree node whose coerced status changes announces its display names, which put an
        /// inactive node's name in brackets.
        /// </summary>
        [Fact]
        public void ArchiveNodeStatusChangeAnnouncesItsDisplayNames()
        {
            var node = new ArchiveNodeVM(new ArchiveNodePoco { Name = "Muster", AktivStatusCoerced = ArchiveNodeAktivStatus.Aktiv });
            var changed = new List<string>();
            node.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            node.AktivStatusCoerced = ArchiveNodeAktivStatus.Inaktiv;

            Assert.Contains(nameof(ArchiveNodeVM.NameGui), changed);
            Assert.Contains(nameof(ArchiveNodeVM.NameGuiWithCount), changed);
        }
    }
}
