// SAP web service BackorderCancel_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.BackorderCancel
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "BackorderCancel_O")]
    public interface BackorderCancel_O
    {
        [System.ServiceModel.OperationContract(Action = "BackorderCancel_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        BackorderCancel_OResponse BackorderCancel_O(BackorderCancel_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class BackorderCancel_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public BackorderCancelRequest BackorderCancelRequest;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class BackorderCancel_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public BackorderCancelResponse BackorderCancelResponse;
    }

    public partial class BackorderCancelRequest
    {
        public string CustomerId { get; set; }
        public string UserName { get; set; }
        [System.Xml.Serialization.XmlArrayItem("BackorderCancelItem")]
        public ct_BackorderCancelRequestBackorderCancelItem[] BackorderCancelItems { get; set; }
    }

    public partial class ct_BackorderCancelRequestBackorderCancelItem
    {
        public string OrderNumber { get; set; }
        public string OrderPosition { get; set; }
    }

    public partial class BackorderCancelResponse
    {
        public ct_Status Status { get; set; }
        [System.Xml.Serialization.XmlArrayItem("BackorderCancelItem")]
        public ct_BackorderCancelResponseBackorderCancelItem[] BackorderCancelItems { get; set; }
    }

    public partial class ct_BackorderCancelResponseBackorderCancelItem
    {
        public string OrderNumber { get; set; }
        public string OrderPosition { get; set; }
        public ct_BackorderCancelResponseMessage BackorderCancelResponseStatus { get; set; }
    }

    public partial class ct_BackorderCancelResponseMessage
    {
        public string MessageNumber { get; set; }
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }
}
