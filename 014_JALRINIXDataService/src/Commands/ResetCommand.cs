/*
 * Resets the database to its initial state. Default settings are prepared and the start date is
 * kept from the stored settings if they can be read. Then every table of the main database is
 * dropped, the tables are recreated, and the defaults are inserted.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/reset")]
    public class ResetCommand : ICommand
    {
        private readonly IEinstellungenDao _einstellungenDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILogger _logger;

        public ResetCommand(ILogger logger, IEinstellungenDao einstellungenDao, IEinstellungenService einstellungenService)
        {
            _einstellungenDao = einstellungenDao;
            _einstellungenService = einstellungenService;
            _logger = logger;
        }

        public bool Execute(string[] args)
        {
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            EinstellungenPoco old = null;
            var def = _einstellungenService.GetDefaultEinstellungen();

            try
            {
                // Settings are read before the tables are dropped; afterwards they would be gone.
                // Any read failure is caught and logged, and the defaults are used unchanged.
                old = _einstellungenDao.GetFirstRestore();
            }
            catch
            {
                _logger.LogWarning("Konnte permanente Einstellungen nicht von DB lesen, setzte alle Parameter zurück.");
            }
            if (old != null)
            {
                // StartDatum is the only value carried over; every other setting reverts to its
                // default.
                def.StartDatum = old.StartDatum;
            }

            // Tables are dropped before being recreated, so the default settings are inserted into
            // an empty settings table.
            DB.DropDBTables(Consts.DB_NAME_HD);

            DBUpgradeMgmt.CreateAndUpdateTablesForData();
            _einstellungenDao.Insert(def);
            return false;
        }
    }
}
