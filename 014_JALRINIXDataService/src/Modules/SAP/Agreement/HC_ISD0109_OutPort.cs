namespace JALRINIX.DataService.Modules.SAP.Agreement {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public enum ReplacementComplexTypeType {
        
        V,
        
        N,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public enum AgreementRequestComplexTypeEntity {
        
        all,
        
        Contract,
        
        ContractPosition,
        
        MixGroup,
        
        Condition,
        
        ConditionScale,
        
        SalesOrder,
        
        Replacement,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public enum ConditionComplexTypeDiscountType {

        BR,

        SP,

        ZU,

        NR,
    }
}
