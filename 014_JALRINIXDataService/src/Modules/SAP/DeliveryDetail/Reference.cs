// SAP web service DeliveryDetail_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.Dataservice.Modules.SAP.DeliveryDetail
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "DeliveryDetail_O")]
    public interface DeliveryDetail_O
    {
        [System.ServiceModel.OperationContract(Action = "DeliveryDetail_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        DeliveryDetail_OResponse DeliveryDetail_O(DeliveryDetail_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class DeliveryDetail_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_DeliveryDetailRequest_V1 DeliveryDetailRequest_V1;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class DeliveryDetail_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_DeliveryDetailResponse_V1 DeliveryDetailResponse_V1;
    }

    public partial class ct_DeliveryDetailRequest_V1
    {
        public string CustomerId { get; set; }
        public string DeliveryNumber { get; set; }
    }

    public partial class ct_DeliveryDetailResponse_V1
    {
        public ct_DeliveryDetailResponse_V1Rows Rows { get; set; }
        public ct_Status Status { get; set; }
    }

    public partial class ct_DeliveryDetailResponseRow
    {
        public string ArchiveId { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public string OrderType { get; set; }
        public System.DateTime DeliveryDate { get; set; }
        public ct_DeliveryDetailResponseRowPositions Positions { get; set; }
        public ct_DeliveryDetailResponseRowArchiveDocuments ArchiveDocuments { get; set; }
    }

    public partial class ct_DeliveryDetailResponseArchiveDocument
    {
        public string ArchiveObjectType { get; set; }
        public string ArchiveId { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
    }

    public partial class ct_DeliveryDetailResponse_V1Rows
    {
        [System.Xml.Serialization.XmlElement("Row")]
        public ct_DeliveryDetailResponseRow[] Row { get; set; }
    }

    public partial class ct_DeliveryDetailResponseRowPositions
    {
        [System.Xml.Serialization.XmlElement("Position")]
        public ct_DeliveryDetailResponsePosition[] Position { get; set; }
    }

    public partial class ct_DeliveryDetailResponsePosition
    {
        public decimal Quantity { get; set; }
        public string PositionNumber { get; set; }
        public string CentralPharmaNumber { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public System.DateTime CustomerOrderDate { get; set; }
        public string CustomerOrderNumber { get; set; }
        public decimal NetPrice { get; set; }
        public decimal NetValue { get; set; }
        public string Batch { get; set; }
        public string HandlingUnitId { get; set; }
        public string CarryOutPricing { get; set; }
        public string MaterialGroup { get; set; }
        public string TaxClassification { get; set; }
        public decimal RetailPrice { get; set; }
        public ct_DeliveryDetailResponsePositionConditions Conditions { get; set; }
    }

    public partial class ct_DeliveryDetailResponseRowArchiveDocuments
    {
        [System.Xml.Serialization.XmlElement("ArchiveDocument")]
        public ct_DeliveryDetailResponseArchiveDocument[] ArchiveDocument { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }

    public partial class ct_DeliveryDetailResponsePositionConditions
    {
        [System.Xml.Serialization.XmlElement("Condition")]
        public ct_DeliveryDetailResponseCondition[] Condition { get; set; }
    }

    public partial class ct_DeliveryDetailResponseCondition
    {
        public string ConditionType { get; set; }
        public decimal ConditionValue { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool ConditionValueSpecified { get; set; }
        public decimal ConditionPercentage { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool ConditionPercentageSpecified { get; set; }
    }
}
