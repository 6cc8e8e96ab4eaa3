// SAP web service BatchRecall_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.BatchRecall
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "BatchRecall_O")]
    public interface BatchRecall_O
    {
        [System.ServiceModel.OperationContract(Action = "BatchRecall_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        BatchRecall_OResponse BatchRecall_O(BatchRecall_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class BatchRecall_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public BatchRecallRequest BatchRecallRequest;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class BatchRecall_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public BatchRecallReponse BatchRecallResponse;
    }

    public partial class BatchRecallRequest
    {
        public string CustomerId { get; set; }
        public string UserName { get; set; }
        public System.DateTime RecallsSince { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool RecallsSinceSpecified { get; set; }
    }

    /// <summary>
    /// The answer of BatchRecall_O: status and recall list.
    /// </summary>
    public partial class BatchRecallReponse : ct_BatchRecallResponse
    {
    }
}
