/*
 * Pairs an upgrade step with the version text it starts from and the one it leads to;
 * DBUpgradeMgmt searches these pairs by FromVersion.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBUpgradeInfo
    {
        public DBUpgradeInfo(string fromVersion, string toVersion, DBVersionBase upgradeSkript)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
            Upgradeskript = upgradeSkript;
        }

        public string FromVersion { get; set; }

        public string ToVersion { get; set; }

        public DBVersionBase Upgradeskript { get; set; }
    }
}
