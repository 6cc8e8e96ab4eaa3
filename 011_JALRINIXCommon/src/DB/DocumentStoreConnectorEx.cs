/*
 * Overrides the document-store connector so that the document database for a year is looked up,
 * created when missing, and then passed to the connector's CreateOrUpdateDokDB_After step. The
 * entities argument is cast to DokumentDBInfoDao and cached in _dokdbinfodao, which
 * UpdateDokumentDB reuses when it receives null.
 */
using System;
using System.Linq;
using ElroZo;
using ScanDAL;
using JALRINIX.Common.Model.DAO.MsSQL;

namespace JALRINIX.Common.DB
{
    public class DocumentStoreConnectorEx : DocumentStoreConnector
    {
        DokumentDBInfoDao _dokdbinfodao;

        public override IDokumentDBInfo CreateOrUpdateDokDB(DocumentStoreConnector connector, int Jahr, object entities)
        {
            _dokdbinfodao = entities as DokumentDBInfoDao;
            var ddbinfo = _dokdbinfodao.ReadAll(true).FirstOrDefault(n => n.Jahr == Jahr);
            if (ddbinfo == null)
            {
                _dokdbinfodao.CreateDokumentDB(Jahr);

                ddbinfo = _dokdbinfodao.ReadAll(true).FirstOrDefault(n => n.Jahr == Jahr);
            }
            if (ddbinfo != null)
            {
                connector.CreateOrUpdateDokDB_After(ddbinfo, entities);
            }

            // Reread after the after-step so the returned info reflects its changes; an exception
            // is thrown if the year still has no entry.
            ddbinfo = _dokdbinfodao.ReadAll(true).FirstOrDefault(n => n.Jahr == Jahr);
            if (ddbinfo == null)
            {
                throw new Exception("Dokumentarchiv nach Anlage nicht gefunden! Kontaktieren Sie bitte Ihre Bridalin-Kundenbetreuer*in!");
            }

            return ddbinfo;
        }

        public override void UpdateDokumentDB(int jahr, int dbversion, object entities)
        {
            if (entities != null)
            {
                _dokdbinfodao = entities as DokumentDBInfoDao;
            }

            _dokdbinfodao.UpdateDokumentDB(jahr, dbversion);
        }
    }
}
