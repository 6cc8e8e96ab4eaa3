// SAP web service ArchiveDocDownload_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.ArchiveDocDownload
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "ArchiveDocDownload_O")]
    public interface ArchiveDocDownload_O
    {
        [System.ServiceModel.OperationContract(Action = "ArchiveDocDownload_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        ArchiveDocDownload_OResponse ArchiveDocDownload_O(ArchiveDocDownload_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class ArchiveDocDownload_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_ArchiveDocDownloadRequest_V1 ArchiveDocDownloadRequest_V1;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class ArchiveDocDownload_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_ArchiveDocDownloadResponse_V1 ArchiveDocDownloadResponse_V1;
    }

    public partial class ct_ArchiveDocDownloadRequest_V1
    {
        public string CustomerId { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public string ArchiveId { get; set; }
    }

    public partial class ct_ArchiveDocDownloadResponse_V1
    {
        public string DocumentSource { get; set; }
        public ct_Status Status { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }
}
