using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class ArchiveTreeTests
    {
        [Fact]
        public void The_default_supplier_is_the_first_one_not_hidden()
        {
            using (var c = new ServiceContainer())
            {
                MatchingTests.BuildArchiveTree(c);
                // The first supplier is hidden after its nodes were built.
                c.Source.ArchiveNodePocos.Single(n => n.SystemGuid == ArchiveTreeService.GhOblezaGuid00.Guid).AktivStatus = ArchiveNodeAktivStatus.Ausgeblendet;

                var tree = c.Resolve<IEinstellungenService>().GetArchiveTreeModel(false);

                Assert.Same(tree.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid10), tree.DefaultRekoLiefNode);
            }
        }
    }
}
