namespace JALRINIX.DataService.Modules.EpharmGh {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum typLanguage {

        de,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoListRequestVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoListResponseVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumSupplierIdType {
        
        HER,
        
        JGM,
        
        KOE,
        
        KWI,
        
        PHA,
        
        PHO,
        
        RIC,
        
        BIC,
        
        FLO,
        
        GMP,
        
        HES,
        
        HOP,
        
        JAC,
        
        MAY,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoDataRequestVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoDataResponseVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumItemIdType {
        
        Barcode,
        
        PZN,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumStorageNote {
        
        K,
        
        E,
        
        T,
        
        M,
        
        U,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoDocRequestVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumDocTypeDocResponse {

        DeliveryNote,

        NarcoticNote,

        AlcoholNote,

        PoisonNote,

        Certificate,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumCertificateType {

        BIO,

        EUMED,

        QUAL,

        SDB,

        SONST,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum typArgeInfoDocResponseVersion {

        [System.Xml.Serialization.XmlEnumAttribute("5.00")]
        Item500,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumDocType {

        DeliveryNote,

        NarcoticNote,

        AlcoholNote,

        PoisonNote,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    public enum enumDeliveryPosType {

        NO,

        NR,

        VD,

        NB,

        NL,

        BP,

        SO,
    }
}
