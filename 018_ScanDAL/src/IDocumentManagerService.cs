/*
 * Contract for managing queues of temporarily scanned documents: reading a queue or its order,
 * getting its changeset, adding, reordering, removing, and uploading images at a sort index.
 */
using System.Collections.Generic;

namespace ScanDAL;

public interface IDocumentManagerService
{
    List<DTemporaryScan> GetDocumentQueue(int iQueue);

    string GetDocumentQueueChangeset();

    void AddDocument(IDokument dok);

    bool ReorderQueue();

    List<DTemporaryScan> GetDocumentQueueOrderOnly(int iQueue);

    void RemoveTemporaryDocument(int Id);

    void RemoveAllTemporaryDocument(int iQueue);

    int UploadImage(ScanData sd, int QueueId, long lAliveId, int SortIndex);

    void UpdateImagePosition(int TemporaryReference, int SortIndex);
}
