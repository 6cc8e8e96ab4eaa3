/*
 * Abstract hook for creating and upgrading per-year document databases, with one implementation
 * set globally through Instance. The default CreateOrUpdateDokDB_After forwards to
 * DocumentStore.UpdateDokDB, and subclasses may override it.
 */
using System;
using System.Runtime.CompilerServices;
namespace ElroZo
{
    public abstract class DocumentStoreConnector
    {
        public static DocumentStoreConnector Instance { get; set; }
        public abstract ScanDAL.IDokumentDBInfo CreateOrUpdateDokDB(DocumentStoreConnector connector, int jahr, Object entities);
        public virtual void CreateOrUpdateDokDB_After(ScanDAL.IDokumentDBInfo ddi, Object entities)
        {
            DocumentStore.UpdateDokDB(ddi, entities);
        }
        public abstract void UpdateDokumentDB(int jahr, int dbversion, Object entities);
    }
}
