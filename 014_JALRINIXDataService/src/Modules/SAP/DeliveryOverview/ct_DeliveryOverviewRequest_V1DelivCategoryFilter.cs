using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace JALRINIX.DataService.Modules.SAP.DeliveryOverview
{
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true)]
    public enum ct_DeliveryOverviewRequest_V1DelivCategoryFilter {
        
        O,
        
        D,
        
        F,
    }
}
