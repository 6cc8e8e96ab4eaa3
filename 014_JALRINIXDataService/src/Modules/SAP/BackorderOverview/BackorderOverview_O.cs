// SAP web service BackorderOverview_O: contract and the data types the jobs send and read, written from
// their callers.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.BackorderOverview
{
    [System.ServiceModel.ServiceContract(Namespace = "", ConfigurationName = "BackorderOverview_O")]
    public interface BackorderOverview_O
    {
        [System.ServiceModel.OperationContract(Action = "BackorderOverview_O", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        BackorderOverview_OResponse BackorderOverview_O(BackorderOverview_ORequest request);
    }
}
