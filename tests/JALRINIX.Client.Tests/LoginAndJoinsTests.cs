using System;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging.Abstractions;
using Moq;
using Xunit;

namespace JALRINIX.Client.Tests
{
    /// <summary>
    /// The rules the client's start path rests on, where they run without WPF (the login view
    /// model itself derives from the WPF window view model): the login it calls, the agenda
    /// actions for the kinds 011 stores, the feature table of the start page.
    /// </summary>
    public class LoginAndJoinsTests
    {
        /// <summary>
        /// Outside the Dev and Test channels the login accepts an active user only with the
        /// password whose hash is stored; a refused login leaves no user logged in.
        /// </summary>
        [Fact]
        public void LoginAcceptsOnlyTheStoredPasswordOfAnActiveUser()
        {
            var userDao = new Mock<IUserDao>();
            var einstellungen = new Mock<IEinstellungenService>();
            einstellungen.Setup(e => e.GetEinstellungen()).Returns(new EinstellungenPoco { Channel = "Prod" });
            var userManagement = new UserManagementService(userDao.Object, null);
            var user = new UserPoco { LoginName = "anna", Aktiv = true, Salt = Convert.ToBase64String(new byte[32]) };
            user.PasswordHashed = userManagement.GetHashedPassword("richtig", user.Salt);
            userDao.Setup(d => d.FindOneByLoginName(It.Is<UserPoco>(u => u.LoginName == "anna"), true)).Returns(user);
            var login = new LoginService(userDao.Object, einstellungen.Object, userManagement);

            Assert.False(login.Login("anna", "falsch"));
            Assert.Null(login.LoggedInUser);
            Assert.False(login.Login("berta", "richtig"));
            Assert.True(login.Login("anna", "richtig"));
            Assert.Same(user, login.LoggedInUser);

            user.Aktiv = false;
            Assert.False(login.Login("anna", "richtig"));
            Assert.Null(login.LoggedInUser);
        }

        /// <summary>
        /// The agenda kinds the backorder and evidence services write get the start page's
        /// actions: the SAP cancellation and the ERP adjustment are exported as open deliveries,
        /// an evidence reminder is mailed.
        /// </summary>
        [Fact]
        public void StoredAgendaKindsGetTheStartPageActions()
        {
            Assert.Equal("Export offene Lieferung", new AgendaVM(new AgendaPoco { Art = AgendaArt.RueckstandAbsageSAP }).ActionName);
            Assert.Equal("Export offene Lieferung", new AgendaVM(new AgendaPoco { Art = AgendaArt.RueckstandAnpassenERP }).ActionName);
            Assert.Equal("Mail Evidenz", new AgendaVM(new AgendaPoco { Art = AgendaArt.Nachlieferung }).ActionName);
        }

        /// <summary>
        /// The open-deliveries button's flag is in the feature table: on Dev it neither fails nor
        /// is off, and in production it is on.
        /// </summary>
        [Fact]
        public void OffeneLieferungenFeatureIsInTheTable()
        {
            foreach (var channel in new[] { "Dev", "Prod" })
            {
                var einstellungen = new Mock<IEinstellungenService>();
                einstellungen.Setup(e => e.GetEinstellungen()).Returns(new EinstellungenPoco { Channel = channel });
                Assert.True(new FeatureService(NullLogger.Instance, einstellungen.Object).IsEnabled(FeatureFlag.OffeneLieferungen));
            }
        }
    }
}
