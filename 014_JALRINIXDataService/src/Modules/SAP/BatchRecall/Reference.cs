namespace JALRINIX.DataService.Modules.SAP.BatchRecall {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_BatchRecallListItem {
        
        private string manufactCodeField;
        
        private string manufactNameField;
        
        private string centralPharmaNumberField;
        
        private string productInfoField;
        
        private string productField;
        
        private string dosageFormField;
        
        private string productStrengthField;
        
        private string registNumberField;
        
        private System.DateTime validDateFromField;
        
        private bool validDateFromFieldSpecified;
        
        private System.DateTime retAccToField;
        
        private bool retAccToFieldSpecified;
        
        private string batchNumberField;
        
        private string batchTextField;
        
        private string productInfoCodeField;
        
        private string packageSizeField;
        
        private string packageSizeUnitField;
        
        private System.DateTime expiryDateField;
        
        private bool expiryDateFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ManufactCode {
            get {
                return this.manufactCodeField;
            }
            set {
                this.manufactCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ManufactName {
            get {
                return this.manufactNameField;
            }
            set {
                this.manufactNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string CentralPharmaNumber {
            get {
                return this.centralPharmaNumberField;
            }
            set {
                this.centralPharmaNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ProductInfo {
            get {
                return this.productInfoField;
            }
            set {
                this.productInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Product {
            get {
                return this.productField;
            }
            set {
                this.productField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string DosageForm {
            get {
                return this.dosageFormField;
            }
            set {
                this.dosageFormField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string ProductStrength {
            get {
                return this.productStrengthField;
            }
            set {
                this.productStrengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string RegistNumber {
            get {
                return this.registNumberField;
            }
            set {
                this.registNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=8)]
        public System.DateTime ValidDateFrom {
            get {
                return this.validDateFromField;
            }
            set {
                this.validDateFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValidDateFromSpecified {
            get {
                return this.validDateFromFieldSpecified;
            }
            set {
                this.validDateFromFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=9)]
        public System.DateTime RetAccTo {
            get {
                return this.retAccToField;
            }
            set {
                this.retAccToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetAccToSpecified {
            get {
                return this.retAccToFieldSpecified;
            }
            set {
                this.retAccToFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string BatchNumber {
            get {
                return this.batchNumberField;
            }
            set {
                this.batchNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string BatchText {
            get {
                return this.batchTextField;
            }
            set {
                this.batchTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string ProductInfoCode {
            get {
                return this.productInfoCodeField;
            }
            set {
                this.productInfoCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=13)]
        public string PackageSize {
            get {
                return this.packageSizeField;
            }
            set {
                this.packageSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public string PackageSizeUnit {
            get {
                return this.packageSizeUnitField;
            }
            set {
                this.packageSizeUnitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=15)]
        public System.DateTime ExpiryDate {
            get {
                return this.expiryDateField;
            }
            set {
                this.expiryDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpiryDateSpecified {
            get {
                return this.expiryDateFieldSpecified;
            }
            set {
                this.expiryDateFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_Status {
        
        private string messageTypeField;
        
        private string messageClassField;
        
        private string messageNumberField;
        
        private string messageTextField;
        
        private string logNumberField;
        
        private string logMessageNumberField;
        
        private string messageVariable1Field;
        
        private string messageVariable2Field;
        
        private string messageVariable3Field;
        
        private string messageVariable4Field;
        
        private string parameterNameField;
        
        private string parameterRowField;
        
        private string parameterFieldField;
        
        private string systemField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string MessageType {
            get {
                return this.messageTypeField;
            }
            set {
                this.messageTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string MessageClass {
            get {
                return this.messageClassField;
            }
            set {
                this.messageClassField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string MessageNumber {
            get {
                return this.messageNumberField;
            }
            set {
                this.messageNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string MessageText {
            get {
                return this.messageTextField;
            }
            set {
                this.messageTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string LogNumber {
            get {
                return this.logNumberField;
            }
            set {
                this.logNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string LogMessageNumber {
            get {
                return this.logMessageNumberField;
            }
            set {
                this.logMessageNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string MessageVariable1 {
            get {
                return this.messageVariable1Field;
            }
            set {
                this.messageVariable1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string MessageVariable2 {
            get {
                return this.messageVariable2Field;
            }
            set {
                this.messageVariable2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string MessageVariable3 {
            get {
                return this.messageVariable3Field;
            }
            set {
                this.messageVariable3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string MessageVariable4 {
            get {
                return this.messageVariable4Field;
            }
            set {
                this.messageVariable4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string ParameterName {
            get {
                return this.parameterNameField;
            }
            set {
                this.parameterNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=11)]
        public string ParameterRow {
            get {
                return this.parameterRowField;
            }
            set {
                this.parameterRowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string ParameterField {
            get {
                return this.parameterFieldField;
            }
            set {
                this.parameterFieldField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string System {
            get {
                return this.systemField;
            }
            set {
                this.systemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_BatchRecallResponse {
        
        private ct_Status statusField;
        
        private ct_BatchRecallListItem[] batchRecallListField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ct_Status Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("BatchRecallListItem", IsNullable=false)]
        public ct_BatchRecallListItem[] BatchRecallList {
            get {
                return this.batchRecallListField;
            }
            set {
                this.batchRecallListField = value;
            }
        }
    }
}
