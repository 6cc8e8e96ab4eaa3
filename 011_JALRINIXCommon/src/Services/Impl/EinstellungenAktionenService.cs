/*
 * Supplies the EinstellungenAktionenPoco settings record. Reads return the first row the DAO
 * reports, or built-in defaults when there is none. Writes update when any row exists and insert
 * otherwise.
 */
namespace JALRINIX.Common.Services.Impl
{
    using System.Linq;
    using System.Xml.Serialization;

    using JALRINIX.Common.Model.DAO;
    using JALRINIX.Common.Model.Data;
    using JALRINIX.Common.Model.Poco;

    using Obleza.DB.DAO;

    using Microsoft.Extensions.Logging;

    public class EinstellungenAktionenService : IEinstellungenAktionenService
    {
        private readonly ILogger _logger;
        private readonly IEinstellungenAktionenDao _dao;

        public EinstellungenAktionenService(ILogger logger, IEinstellungenAktionenDao dao)
        {
            _logger = logger;
            _dao = dao;
        }

        public EinstellungenAktionenPoco GetDefaultEinstellungen()
        {
            // These defaults are only constructed and returned; nothing here stores them through
            // the DAO.
            return new EinstellungenAktionenPoco
                   {
                Id = 1, 
                Absatzsteigerungsfaktor = 1m, 
                Bevorratungszeit = 1m, 
                EWE = 1m,
                EWG = 1m,
                LRE = 1m, 
                LRG = 1m, 
                RSE = 2,
                RSG = 1,
                FiktiveLagerreichweite = 1
            };
        }

        public EinstellungenAktionenPoco GetEinstellungen()
        {
            // An empty DAO result makes FirstOrDefault yield null, so the caller gets a new
            // default object on each such call.
            return _dao.ReadAll(true).FirstOrDefault() ?? ((IEinstellungenAktionenService)this).GetDefaultEinstellungen();
        }

        public void Set(EinstellungenAktionenPoco data)
        {
            // The table is treated as holding at most one record. Any existing row sends the data
            // to Update, and only an empty table leads to Insert.
            if (_dao.ReadAll(true).Any())
            {
                _dao.Update(data);
            }
            else
            {
                _dao.Insert(data);
            }
        }
    }
}
