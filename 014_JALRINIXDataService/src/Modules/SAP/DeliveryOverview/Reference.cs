// SAP web service DeliveryOverview_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.DeliveryOverview
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "DeliveryOverview_O")]
    public interface DeliveryOverview_O
    {
        [System.ServiceModel.OperationContract(Action = "DeliveryOverview_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        DeliveryOverview_OResponse DeliveryOverview_O(DeliveryOverview_ORequest request);
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class DeliveryOverview_ORequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_DeliveryOverviewRequest_V1 DeliveryOverviewRequest_V1;
    }

    [System.ServiceModel.MessageContract(IsWrapped = false)]
    public partial class DeliveryOverview_OResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "", Order = 0)]
        public ct_DeliveryOverviewResponse_V1 DeliveryOverviewResponse_V1;
    }

    public partial class ct_DeliveryOverviewRequest_V1
    {
        public string CustomerId { get; set; }
        public System.DateTime FromDate { get; set; }
        public System.DateTime ToDate { get; set; }
        public ct_DeliveryOverviewRequest_V1DelivCategoryFilter DelivCategoryFilter { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool DelivCategoryFilterSpecified { get; set; }
    }

    public partial class ct_DeliveryOverviewResponse_V1
    {
        public ct_DeliveryOverviewResponse_V1Rows Rows { get; set; }
        public ct_Status Status { get; set; }
    }

    public partial class ct_DeliveryOverviewResponse_V1Rows
    {
        [System.Xml.Serialization.XmlElement("Row")]
        public ct_DeliveryOverviewResponse_V1RowsRow[] Row { get; set; }
    }

    public partial class ct_DeliveryOverviewResponse_V1RowsRow : ct_DeliveryOverviewResponseRow
    {
        public ct_DeliveryOverviewResponse_V1RowsRowCustomerOrders CustomerOrders { get; set; }
    }

    public partial class ct_DeliveryOverviewResponseRow
    {
        public string DeliveryNumber { get; set; }
        public System.DateTime DeliveryDate { get; set; }
        public int PositionCounter { get; set; }
        public decimal ValueOfGoods { get; set; }
        public string DistributionChannel { get; set; }
    }

    public partial class ct_DeliveryOverviewResponse_V1RowsRowCustomerOrders
    {
        [System.Xml.Serialization.XmlElement("CustomerOrder")]
        public ct_DeliveryOverviewResponseCustomerOrder[] CustomerOrder { get; set; }
    }

    public partial class ct_DeliveryOverviewResponseCustomerOrder
    {
        public string CustomerOrderNumber { get; set; }
        public System.DateTime CustomerOrderDate { get; set; }
    }

    public partial class ct_Status
    {
        public string MessageType { get; set; }
        public string MessageText { get; set; }
    }
}
