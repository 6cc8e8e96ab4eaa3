// SAP web service InvoiceOverview_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.InvoiceOverview
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "InvoiceOverview_O")]
    public interface InvoiceOverview_O
    {
        [System.ServiceModel.OperationContract(Action = "InvoiceOverview_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        InvoiceOverview_OResponse InvoiceOverview_O(InvoiceOverview_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class InvoiceOverview_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_InvoiceOverviewRequest_V1 InvoiceOverviewRequest_V1;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class InvoiceOverview_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_InvoiceOverviewResponse_V1 InvoiceOverviewResponse_V1;
    }

    public partial class ct_InvoiceOverviewRequest_V1
    {
        public string CustomerId { get; set; }
        public System.DateTime FromDate { get; set; }
        public System.DateTime ToDate { get; set; }
        public string InvoiceNumber { get; set; }
    }

    public partial class ct_InvoiceOverviewResponse_V1
    {
        public ct_InvoiceOverviewResponse_V1Rows Rows { get; set; }
        public ct_Status Status { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseRow
    {
        public string InvoiceNumber { get; set; }
        public string BusinessPartnerId { get; set; }
        public System.DateTime InvoiceDate { get; set; }
        public string InvoiceType { get; set; }
        public string BillCategory { get; set; }
        public string SalesDocumentCategory { get; set; }
        public string ReferenceDocCancellation { get; set; }
        public string DetailIconName { get; set; }
        public string DistributionChannel { get; set; }
        public decimal NetValue { get; set; }
        public decimal GrossValue { get; set; }
        public string TaxAmount { get; set; }
        public string ArchiveId { get; set; }
        public string ArchiveDocumentId { get; set; }
        public string ArchiveDocumentType { get; set; }
        public ct_InvoiceOverviewResponseRowPositions Positions { get; set; }
        public ct_InvoiceOverviewResponseRowTaxSegmentations TaxSegmentations { get; set; }
    }

    public partial class ct_InvoiceOverviewResponsePosition
    {
        public string InvoiceNumber { get; set; }
        public System.DateTime InvoiceDate { get; set; }
        public string InvoiceType { get; set; }
        public string SalesDocumentCategory { get; set; }
        public string ReferenceDocCancellation { get; set; }
        public string DetailIconName { get; set; }
        public string DistributionChannel { get; set; }
        public decimal NetValue { get; set; }
        public decimal GrossValue { get; set; }
        public string TaxAmount { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseTaxSegmentation
    {
        public string Type { get; set; }
        public decimal Percentage { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Amount { get; set; }
        public decimal GrossValue { get; set; }
        public ct_InvoiceOverviewResponseTaxSegmentationRelations Relations { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseTaxSegmentationRelations
    {
        [System.Xml.Serialization.XmlElement("Relation")]
        public ct_InvoiceOverviewResponseRelation[] Relation { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseRelation
    {
        public string Type { get; set; }
        public decimal NetValue { get; set; }
        public decimal Amount { get; set; }
    }

    public partial class ct_InvoiceOverviewResponse_V1Rows
    {
        [System.Xml.Serialization.XmlElement("Row")]
        public ct_InvoiceOverviewResponseRow[] Row { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseRowPositions
    {
        [System.Xml.Serialization.XmlElement("Position")]
        public ct_InvoiceOverviewResponsePosition[] Position { get; set; }
    }

    public partial class ct_InvoiceOverviewResponseRowTaxSegmentations
    {
        [System.Xml.Serialization.XmlElement("TaxSegmentation")]
        public ct_InvoiceOverviewResponseTaxSegmentation[] TaxSegmentation { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }
}
