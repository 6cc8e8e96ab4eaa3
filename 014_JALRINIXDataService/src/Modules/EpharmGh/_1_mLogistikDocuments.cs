namespace JALRINIX.DataService.Modules.EpharmGh
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typOtherPosSplitInfo {
    
    private typCustOrderRefDeliveryNote custOrderRefField;
    
    private typCertificate[] certificatesField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string subDocNrField;
    
    private string quantityEffField;
    
    private string batchField;
    
    private System.DateTime expirationDateField;
    
    private bool expirationDateFieldSpecified;
    
    private string controlNumberField;
    
    private System.DateTime checkDateField;
    
    private bool checkDateFieldSpecified;
    
    private string suppItemInfoField;
    
    /// <remarks/>
    public typCustOrderRefDeliveryNote CustOrderRef {
      get {
        return this.custOrderRefField;
      }
      set {
        this.custOrderRefField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Certificates")]
    public typCertificate[] Certificates {
      get {
        return this.certificatesField;
      }
      set {
        this.certificatesField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SubDocNr {
      get {
        return this.subDocNrField;
      }
      set {
        this.subDocNrField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string QuantityEff {
      get {
        return this.quantityEffField;
      }
      set {
        this.quantityEffField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Batch {
      get {
        return this.batchField;
      }
      set {
        this.batchField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
    public System.DateTime ExpirationDate {
      get {
        return this.expirationDateField;
      }
      set {
        this.expirationDateField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExpirationDateSpecified {
      get {
        return this.expirationDateFieldSpecified;
      }
      set {
        this.expirationDateFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ControlNumber {
      get {
        return this.controlNumberField;
      }
      set {
        this.controlNumberField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
    public System.DateTime CheckDate {
      get {
        return this.checkDateField;
      }
      set {
        this.checkDateField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CheckDateSpecified {
      get {
        return this.checkDateFieldSpecified;
      }
      set {
        this.checkDateFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SuppItemInfo {
      get {
        return this.suppItemInfoField;
      }
      set {
        this.suppItemInfoField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typCustOrderRefDeliveryNote {
    
    private string orderNumberField;
    
    private string posIdField;
    
    private System.DateTime dateField;
    
    private bool dateFieldSpecified;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string OrderNumber {
      get {
        return this.orderNumberField;
      }
      set {
        this.orderNumberField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string PosId {
      get {
        return this.posIdField;
      }
      set {
        this.posIdField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
    public System.DateTime Date {
      get {
        return this.dateField;
      }
      set {
        this.dateField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DateSpecified {
      get {
        return this.dateFieldSpecified;
      }
      set {
        this.dateFieldSpecified = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typCertificate {
    
    private enumCertificateType certificateTypeField;
    
    private string certificateField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumCertificateType CertificateType {
      get {
        return this.certificateTypeField;
      }
      set {
        this.certificateTypeField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Certificate {
      get {
        return this.certificateField;
      }
      set {
        this.certificateField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typDeliveryNote {
    
    private typDeliveryNotePos[] deliveryNotePosField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string channelField;
    
    private string positionsField;
    
    private string quantityEffField;
    
    private decimal amountDeliveryField;
    
    private bool amountDeliveryFieldSpecified;
    
    private string suppDocInfoField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("DeliveryNotePos")]
    public typDeliveryNotePos[] DeliveryNotePos {
      get {
        return this.deliveryNotePosField;
      }
      set {
        this.deliveryNotePosField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Channel {
      get {
        return this.channelField;
      }
      set {
        this.channelField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string Positions {
      get {
        return this.positionsField;
      }
      set {
        this.positionsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string QuantityEff {
      get {
        return this.quantityEffField;
      }
      set {
        this.quantityEffField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal AmountDelivery {
      get {
        return this.amountDeliveryField;
      }
      set {
        this.amountDeliveryField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AmountDeliverySpecified {
      get {
        return this.amountDeliveryFieldSpecified;
      }
      set {
        this.amountDeliveryFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SuppDocInfo {
      get {
        return this.suppDocInfoField;
      }
      set {
        this.suppDocInfoField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typDeliveryNotePos {
    
    private object itemField;
    
    private typDeliveryPosSplitInfo[] deliveryPosSplitInfoField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string posIdField;
    
    private string posRefField;
    
    private bool importField;
    
    private bool importFieldSpecified;
    
    private decimal priceRefundField;
    
    private bool priceRefundFieldSpecified;
    
    private decimal priceRetailField;
    
    private bool priceRetailFieldSpecified;
    
    private decimal vATField;
    
    private bool rxField;
    
    private bool narcoticField;
    
    private bool narcoticAppIIIField;
    
    private bool psychotropicField;
    
    private bool vetFarmField;
    
    private bool vetOthersField;
    
    private bool hazSubstField;
    
    private bool hazGoodsField;
    
    private enumStorageNote storageNoteField;
    
    private bool storageNoteFieldSpecified;
    
    private bool expiryIndicatorField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("NonStandardItem", typeof(typNonStandardItem))]
    [System.Xml.Serialization.XmlElementAttribute("StandardItem", typeof(typStandardItem))]
    public object Item {
      get {
        return this.itemField;
      }
      set {
        this.itemField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("DeliveryPosSplitInfo")]
    public typDeliveryPosSplitInfo[] DeliveryPosSplitInfo {
      get {
        return this.deliveryPosSplitInfoField;
      }
      set {
        this.deliveryPosSplitInfoField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string PosId {
      get {
        return this.posIdField;
      }
      set {
        this.posIdField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string PosRef {
      get {
        return this.posRefField;
      }
      set {
        this.posRefField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Import {
      get {
        return this.importField;
      }
      set {
        this.importField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ImportSpecified {
      get {
        return this.importFieldSpecified;
      }
      set {
        this.importFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal PriceRefund {
      get {
        return this.priceRefundField;
      }
      set {
        this.priceRefundField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PriceRefundSpecified {
      get {
        return this.priceRefundFieldSpecified;
      }
      set {
        this.priceRefundFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal PriceRetail {
      get {
        return this.priceRetailField;
      }
      set {
        this.priceRetailField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PriceRetailSpecified {
      get {
        return this.priceRetailFieldSpecified;
      }
      set {
        this.priceRetailFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal VAT {
      get {
        return this.vATField;
      }
      set {
        this.vATField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Rx {
      get {
        return this.rxField;
      }
      set {
        this.rxField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Narcotic {
      get {
        return this.narcoticField;
      }
      set {
        this.narcoticField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool NarcoticAppIII {
      get {
        return this.narcoticAppIIIField;
      }
      set {
        this.narcoticAppIIIField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Psychotropic {
      get {
        return this.psychotropicField;
      }
      set {
        this.psychotropicField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetFarm {
      get {
        return this.vetFarmField;
      }
      set {
        this.vetFarmField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetOthers {
      get {
        return this.vetOthersField;
      }
      set {
        this.vetOthersField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazSubst {
      get {
        return this.hazSubstField;
      }
      set {
        this.hazSubstField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazGoods {
      get {
        return this.hazGoodsField;
      }
      set {
        this.hazGoodsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumStorageNote StorageNote {
      get {
        return this.storageNoteField;
      }
      set {
        this.storageNoteField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StorageNoteSpecified {
      get {
        return this.storageNoteFieldSpecified;
      }
      set {
        this.storageNoteFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool ExpiryIndicator {
      get {
        return this.expiryIndicatorField;
      }
      set {
        this.expiryIndicatorField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typDeliveryPosSplitInfo {
    
    private typCustOrderRefDeliveryNote custOrderRefField;
    
    private typCertificate[] certificatesField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string subDocNrField;
    
    private enumDeliveryPosType posTypeField;
    
    private bool transferField;
    
    private string quantityField;
    
    private string quantityEffField;
    
    private string batchField;
    
    private System.DateTime expirationDateField;
    
    private bool expirationDateFieldSpecified;
    
    private string controlNumberField;
    
    private System.DateTime checkDateField;
    
    private bool checkDateFieldSpecified;
    
    private string deliverySortGroupField;
    
    private string boxNumberField;
    
    private decimal priceDeliveryField;
    
    private bool priceDeliveryFieldSpecified;
    
    private string posCodeField;
    
    private decimal amountDeliveryField;
    
    private bool amountDeliveryFieldSpecified;
    
    private string suppItemInfoField;
    
    /// <remarks/>
    public typCustOrderRefDeliveryNote CustOrderRef {
      get {
        return this.custOrderRefField;
      }
      set {
        this.custOrderRefField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Certificates")]
    public typCertificate[] Certificates {
      get {
        return this.certificatesField;
      }
      set {
        this.certificatesField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SubDocNr {
      get {
        return this.subDocNrField;
      }
      set {
        this.subDocNrField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumDeliveryPosType PosType {
      get {
        return this.posTypeField;
      }
      set {
        this.posTypeField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Transfer {
      get {
        return this.transferField;
      }
      set {
        this.transferField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string Quantity {
      get {
        return this.quantityField;
      }
      set {
        this.quantityField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string QuantityEff {
      get {
        return this.quantityEffField;
      }
      set {
        this.quantityEffField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Batch {
      get {
        return this.batchField;
      }
      set {
        this.batchField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
    public System.DateTime ExpirationDate {
      get {
        return this.expirationDateField;
      }
      set {
        this.expirationDateField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExpirationDateSpecified {
      get {
        return this.expirationDateFieldSpecified;
      }
      set {
        this.expirationDateFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ControlNumber {
      get {
        return this.controlNumberField;
      }
      set {
        this.controlNumberField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
    public System.DateTime CheckDate {
      get {
        return this.checkDateField;
      }
      set {
        this.checkDateField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CheckDateSpecified {
      get {
        return this.checkDateFieldSpecified;
      }
      set {
        this.checkDateFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DeliverySortGroup {
      get {
        return this.deliverySortGroupField;
      }
      set {
        this.deliverySortGroupField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string BoxNumber {
      get {
        return this.boxNumberField;
      }
      set {
        this.boxNumberField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal PriceDelivery {
      get {
        return this.priceDeliveryField;
      }
      set {
        this.priceDeliveryField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PriceDeliverySpecified {
      get {
        return this.priceDeliveryFieldSpecified;
      }
      set {
        this.priceDeliveryFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string PosCode {
      get {
        return this.posCodeField;
      }
      set {
        this.posCodeField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal AmountDelivery {
      get {
        return this.amountDeliveryField;
      }
      set {
        this.amountDeliveryField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AmountDeliverySpecified {
      get {
        return this.amountDeliveryFieldSpecified;
      }
      set {
        this.amountDeliveryFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SuppItemInfo {
      get {
        return this.suppItemInfoField;
      }
      set {
        this.suppItemInfoField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typNarcoticNote {
    
    private typNarcoticNotePos[] narcoticNotePosField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string deliveryDocRefNrField;
    
    private string channelField;
    
    private string positionsField;
    
    private string quantityEffField;
    
    private string suppDocInfoField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("NarcoticNotePos")]
    public typNarcoticNotePos[] NarcoticNotePos {
      get {
        return this.narcoticNotePosField;
      }
      set {
        this.narcoticNotePosField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DeliveryDocRefNr {
      get {
        return this.deliveryDocRefNrField;
      }
      set {
        this.deliveryDocRefNrField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Channel {
      get {
        return this.channelField;
      }
      set {
        this.channelField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string Positions {
      get {
        return this.positionsField;
      }
      set {
        this.positionsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string QuantityEff {
      get {
        return this.quantityEffField;
      }
      set {
        this.quantityEffField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SuppDocInfo {
      get {
        return this.suppDocInfoField;
      }
      set {
        this.suppDocInfoField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typNarcoticNotePos {
    
    private object itemField;
    
    private typOtherPosSplitInfo[] otherPosSplitInfoField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string posIdField;
    
    private bool importField;
    
    private bool importFieldSpecified;
    
    private bool rxField;
    
    private bool narcoticField;
    
    private bool narcoticAppIIIField;
    
    private bool psychotropicField;
    
    private bool vetFarmField;
    
    private bool vetOthersField;
    
    private bool hazSubstField;
    
    private bool hazGoodsField;
    
    private enumStorageNote storageNoteField;
    
    private bool storageNoteFieldSpecified;
    
    private bool expiryIndicatorField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("NonStandardItem", typeof(typNonStandardItem))]
    [System.Xml.Serialization.XmlElementAttribute("StandardItem", typeof(typStandardItem))]
    public object Item {
      get {
        return this.itemField;
      }
      set {
        this.itemField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("OtherPosSplitInfo")]
    public typOtherPosSplitInfo[] OtherPosSplitInfo {
      get {
        return this.otherPosSplitInfoField;
      }
      set {
        this.otherPosSplitInfoField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string PosId {
      get {
        return this.posIdField;
      }
      set {
        this.posIdField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Import {
      get {
        return this.importField;
      }
      set {
        this.importField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ImportSpecified {
      get {
        return this.importFieldSpecified;
      }
      set {
        this.importFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Rx {
      get {
        return this.rxField;
      }
      set {
        this.rxField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Narcotic {
      get {
        return this.narcoticField;
      }
      set {
        this.narcoticField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool NarcoticAppIII {
      get {
        return this.narcoticAppIIIField;
      }
      set {
        this.narcoticAppIIIField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Psychotropic {
      get {
        return this.psychotropicField;
      }
      set {
        this.psychotropicField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetFarm {
      get {
        return this.vetFarmField;
      }
      set {
        this.vetFarmField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetOthers {
      get {
        return this.vetOthersField;
      }
      set {
        this.vetOthersField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazSubst {
      get {
        return this.hazSubstField;
      }
      set {
        this.hazSubstField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazGoods {
      get {
        return this.hazGoodsField;
      }
      set {
        this.hazGoodsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumStorageNote StorageNote {
      get {
        return this.storageNoteField;
      }
      set {
        this.storageNoteField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StorageNoteSpecified {
      get {
        return this.storageNoteFieldSpecified;
      }
      set {
        this.storageNoteFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool ExpiryIndicator {
      get {
        return this.expiryIndicatorField;
      }
      set {
        this.expiryIndicatorField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typPoisonNote {
    
    private typPoisonNotePos[] poisonNotePosField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string deliveryDocRefNrField;
    
    private string channelField;
    
    private string positionsField;
    
    private string quantityEffField;
    
    private string suppDocInfoField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("PoisonNotePos")]
    public typPoisonNotePos[] PoisonNotePos {
      get {
        return this.poisonNotePosField;
      }
      set {
        this.poisonNotePosField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DeliveryDocRefNr {
      get {
        return this.deliveryDocRefNrField;
      }
      set {
        this.deliveryDocRefNrField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Channel {
      get {
        return this.channelField;
      }
      set {
        this.channelField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string Positions {
      get {
        return this.positionsField;
      }
      set {
        this.positionsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string QuantityEff {
      get {
        return this.quantityEffField;
      }
      set {
        this.quantityEffField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SuppDocInfo {
      get {
        return this.suppDocInfoField;
      }
      set {
        this.suppDocInfoField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typPoisonNotePos {
    
    private object itemField;
    
    private typOtherPosSplitInfo[] otherPosSplitInfoField;
    
    private typSupplierSpecials[] supplierSpecialsField;
    
    private string posIdField;
    
    private bool importField;
    
    private bool importFieldSpecified;
    
    private bool rxField;
    
    private bool narcoticField;
    
    private bool narcoticAppIIIField;
    
    private bool psychotropicField;
    
    private bool vetFarmField;
    
    private bool vetOthersField;
    
    private bool hazSubstField;
    
    private bool hazGoodsField;
    
    private enumStorageNote storageNoteField;
    
    private bool storageNoteFieldSpecified;
    
    private bool expiryIndicatorField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("NonStandardItem", typeof(typNonStandardItem))]
    [System.Xml.Serialization.XmlElementAttribute("StandardItem", typeof(typStandardItem))]
    public object Item {
      get {
        return this.itemField;
      }
      set {
        this.itemField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("OtherPosSplitInfo")]
    public typOtherPosSplitInfo[] OtherPosSplitInfo {
      get {
        return this.otherPosSplitInfoField;
      }
      set {
        this.otherPosSplitInfoField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
    public typSupplierSpecials[] SupplierSpecials {
      get {
        return this.supplierSpecialsField;
      }
      set {
        this.supplierSpecialsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger")]
    public string PosId {
      get {
        return this.posIdField;
      }
      set {
        this.posIdField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Import {
      get {
        return this.importField;
      }
      set {
        this.importField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ImportSpecified {
      get {
        return this.importFieldSpecified;
      }
      set {
        this.importFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Rx {
      get {
        return this.rxField;
      }
      set {
        this.rxField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Narcotic {
      get {
        return this.narcoticField;
      }
      set {
        this.narcoticField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool NarcoticAppIII {
      get {
        return this.narcoticAppIIIField;
      }
      set {
        this.narcoticAppIIIField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Psychotropic {
      get {
        return this.psychotropicField;
      }
      set {
        this.psychotropicField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetFarm {
      get {
        return this.vetFarmField;
      }
      set {
        this.vetFarmField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool VetOthers {
      get {
        return this.vetOthersField;
      }
      set {
        this.vetOthersField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazSubst {
      get {
        return this.hazSubstField;
      }
      set {
        this.hazSubstField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool HazGoods {
      get {
        return this.hazGoodsField;
      }
      set {
        this.hazGoodsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumStorageNote StorageNote {
      get {
        return this.storageNoteField;
      }
      set {
        this.storageNoteField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StorageNoteSpecified {
      get {
        return this.storageNoteFieldSpecified;
      }
      set {
        this.storageNoteFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool ExpiryIndicator {
      get {
        return this.expiryIndicatorField;
      }
      set {
        this.expiryIndicatorField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typDocumentData {
    
    private string docNrField;
    
    private System.DateTime docDateField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DocNr {
      get {
        return this.docNrField;
      }
      set {
        this.docNrField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public System.DateTime DocDate {
      get {
        return this.docDateField;
      }
      set {
        this.docDateField = value;
      }
    }
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class typInfoDataResponse {
    
    private enumDocType docTypeField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public enumDocType DocType {
      get {
        return this.docTypeField;
      }
      set {
        this.docTypeField = value;
      }
    }
  }
}
