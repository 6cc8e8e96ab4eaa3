// SAP web service InvoiceDetail_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.InvoiceDetail
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "InvoiceDetail_O")]
    public interface InvoiceDetail_O
    {
        [System.ServiceModel.OperationContract(Action = "InvoiceDetail_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        InvoiceDetail_OResponse InvoiceDetail_O(InvoiceDetail_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class InvoiceDetail_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_InvoiceDetailRequest_V2 InvoiceDetailRequest_V2;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class InvoiceDetail_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_InvoiceDetailResponse_V2 InvoiceDetailResponse_V2;
    }

    public partial class ct_InvoiceDetailRequest_V2
    {
        public string CustomerId { get; set; }
        public string InvoiceNumber { get; set; }
        public string UserName { get; set; }
    }

    public partial class ct_InvoiceDetailResponse_V2
    {
        public ct_InvoiceDetailResponse_V2Rows Rows { get; set; }
        public ct_Status Status { get; set; }
    }

    public partial class ct_InvoiceDetailResponseRow
    {
        public string InvoiceType { get; set; }
        public System.DateTime InvoiceDate { get; set; }
        public string SalesDocumentCategory { get; set; }
        public string BillCategory { get; set; }
        public string DistributionChannel { get; set; }
        public decimal NetValue { get; set; }
        public decimal GrossValue { get; set; }
        public decimal TaxAmount { get; set; }
        public ct_InvoiceDetailResponseRowPositions Positions { get; set; }
    }

    public partial class ct_InvoiceDetailResponseCondition
    {
        public string ConditionType { get; set; }
        public decimal ConditionValue { get; set; }
    }

    public partial class ct_InvoiceDetailResponse_V2Rows
    {
        [System.Xml.Serialization.XmlElement("Row")]
        public ct_InvoiceDetailResponseRow[] Row { get; set; }
    }

    public partial class ct_InvoiceDetailResponseRowPositions
    {
        [System.Xml.Serialization.XmlElement("Position")]
        public ct_InvoiceDetailResponsePosition[] Position { get; set; }
    }

    public partial class ct_InvoiceDetailResponsePosition
    {
        public string InvoiceNumber { get; set; }
        public string InvoicePositionNumber { get; set; }
        public string ReferenceDocumentNumber { get; set; }
        public decimal InvoiceQuantity { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool InvoiceQuantitySpecified { get; set; }
        public string CentralPharmaNumber { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public System.DateTime CustomerOrderDate { get; set; }
        public string CustomerOrderNumber { get; set; }
        public decimal NetValue { get; set; }
        public decimal GrossValue { get; set; }
        public decimal TaxAmount { get; set; }
        public string CarryOutPricing { get; set; }
        public string MaterialGroup { get; set; }
        public string TaxClassification { get; set; }
        public ct_InvoiceDetailResponsePositionConditions Conditions { get; set; }
    }

    public partial class ct_InvoiceDetailResponsePositionConditions
    {
        [System.Xml.Serialization.XmlElement("Condition")]
        public ct_InvoiceDetailResponseCondition[] Condition { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }
}
