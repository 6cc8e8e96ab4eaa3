using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class RueckstandTests
    {
        [Fact]
        public void A_session_finds_only_its_own_headers()
        {
            using (var c = new ServiceContainer())
            {
                var alt = new RueckstandSessionPoco { Id = 1 };
                var neu = new RueckstandSessionPoco { Id = 2 };
                c.Source.RueckstandKopfPocos.Add(new RueckstandKopfPoco { Id = 1, PZN = "1234567", ZuRueckstandSession = alt });

                Assert.Empty(c.Resolve<IRueckstandKopfDao>().FindByFKeyZuRueckstandSession(neu, false));
            }
        }
    }
}
