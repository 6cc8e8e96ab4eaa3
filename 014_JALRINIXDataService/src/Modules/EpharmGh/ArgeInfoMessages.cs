using System;
using System.Xml.Serialization;

#nullable disable

namespace JALRINIX.DataService.Modules.EpharmGh
{
    // The ArgeInfo request and response messages of the ePharmGH interface and their parts that
    // the xsd-generated files beside this one refer to; written from what the jobs send and read.

    public class typArgeInfoListRequest
    {
        [XmlAttribute] public typArgeInfoListRequestVersion Version { get; set; }
        [XmlAttribute] public typLanguage Language { get; set; }
    }

    public class typInfoListGeneral
    {
        public string RequestId { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class typSupplier
    {
        [XmlAttribute] public enumSupplierIdType Id { get; set; }
        [XmlAttribute] public string Branch { get; set; }
    }

    public class typPeriod
    {
        [XmlAttribute(DataType = "date")] public DateTime Begin { get; set; }
        [XmlAttribute(DataType = "date")] public DateTime End { get; set; }
    }

    public class typDocumentRef
    {
        [XmlAttribute] public string DocNr { get; set; }
    }

    public class typDocuments
    {
        [XmlAttribute] public enumDocType DocType { get; set; }
        [XmlAttribute] public string DocNr { get; set; }
        [XmlAttribute] public DateTime Date { get; set; }
        [XmlAttribute] public bool DataAvailable { get; set; }
        [XmlAttribute] public bool DocAvailable { get; set; }
    }

    public class typExceptionalCaseInfo
    {
        [XmlAttribute] public string ExceptionCode { get; set; }
        [XmlAttribute] public string ExceptionText { get; set; }
    }

    public class typStandardItem
    {
        [XmlAttribute] public enumItemIdType Type { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Productname { get; set; }
    }

    public class typNonStandardItem
    {
        [XmlAttribute] public string Productname { get; set; }
    }

    public class typAlcoholNote
    {
        [XmlElement("AlcoholNotePos")] public typNarcoticNotePos[] AlcoholNotePos { get; set; }
        [XmlElement("SupplierSpecials")] public typSupplierSpecials[] SupplierSpecials { get; set; }
        [XmlAttribute] public string DeliveryDocRefNr { get; set; }
        [XmlAttribute] public string Channel { get; set; }
        [XmlAttribute(DataType = "positiveInteger")] public string Positions { get; set; }
        [XmlAttribute] public string SuppDocInfo { get; set; }
    }

    public class typDocumentRefPdf
    {
        [XmlAttribute] public string DocNr { get; set; }
    }

    public class typDocumentPdf
    {
        [XmlAttribute] public string FileName { get; set; }
        [XmlText(DataType = "base64Binary")] public byte[] Pdf { get; set; }
    }

    public class ArgeInfoListRequestInfoListRequest
    {
        public typPeriod Period { get; set; }
    }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ArgeInfoListResponse
    {
        [XmlAttribute] public typArgeInfoListResponseVersion Version { get; set; }
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        [XmlElement("InfoListResponse", typeof(ArgeInfoListResponseInfoListResponse))]
        public object[] Items { get; set; }
    }

    public class ArgeInfoListResponseInfoListResponse
    {
        [XmlElement("Documents", typeof(typDocuments))]
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        [XmlElement("Period", typeof(typPeriod))]
        public object[] Items { get; set; }
    }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ArgeInfoDataRequest
    {
        [XmlAttribute] public typArgeInfoDataRequestVersion Version { get; set; }
        [XmlAttribute] public typLanguage Language { get; set; }
        public ArgeInfoDataRequestGeneral General { get; set; }
        public ArgeInfoDataRequestInfoDataRequest InfoDataRequest { get; set; }
    }

    public class ArgeInfoDataRequestGeneral : typInfoListGeneral
    {
        public typCustomer Customer { get; set; }
        public typSupplier Supplier { get; set; }
    }

    public class ArgeInfoDataRequestInfoDataRequest
    {
        [XmlAttribute] public enumDocType DocType { get; set; }
        [XmlIgnore] public bool DocTypeSpecified { get; set; }
        [XmlElement("DocumentRef")] public typDocumentRef[] DocumentRef { get; set; }
    }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ArgeInfoDataResponse
    {
        [XmlAttribute] public typArgeInfoDataResponseVersion Version { get; set; }
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        [XmlElement("InfoDataResponse", typeof(ArgeInfoDataResponseInfoDataResponse))]
        public object[] Items { get; set; }
    }

    public class ArgeInfoDataResponseInfoDataResponse : typInfoDataResponse
    {
        [XmlElement("DocumentData", typeof(DocumentData))]
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        public object[] Items { get; set; }
    }

    public class DocumentData : typDocumentData
    {
        [XmlElement("AlcoholNote", typeof(typAlcoholNote))]
        [XmlElement("DeliveryNote", typeof(typDeliveryNote))]
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        [XmlElement("NarcoticNote", typeof(typNarcoticNote))]
        [XmlElement("PoisonNote", typeof(typPoisonNote))]
        public object[] Items { get; set; }
    }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ArgeInfoDocRequest
    {
        [XmlAttribute] public typArgeInfoDocRequestVersion Version { get; set; }
        [XmlAttribute] public typLanguage Language { get; set; }
        public ArgeInfoDocRequestGeneral General { get; set; }
        public ArgeInfoDocRequestInfoDocRequest InfoDocRequest { get; set; }
    }

    public class ArgeInfoDocRequestGeneral : typInfoListGeneral
    {
        public typCustomer Customer { get; set; }
        public typSupplier Supplier { get; set; }
    }

    public class ArgeInfoDocRequestInfoDocRequest
    {
        [XmlAttribute] public enumDocTypeDocResponse DocType { get; set; }
        [XmlIgnore] public bool DocTypeSpecified { get; set; }
        public typDocumentRefPdf DocumentRefPdf { get; set; }
    }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ArgeInfoDocResponse
    {
        [XmlAttribute] public typArgeInfoDocResponseVersion Version { get; set; }
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        [XmlElement("InfoDocResponse", typeof(ArgeInfoDocResponseInfoDocResponse))]
        public object[] Items { get; set; }
    }

    public class ArgeInfoDocResponseInfoDocResponse
    {
        [XmlElement("DocumentPdf", typeof(typDocumentPdf))]
        [XmlElement("ExceptionalCaseInfo", typeof(typExceptionalCaseInfo))]
        public object[] Items { get; set; }
    }
}
