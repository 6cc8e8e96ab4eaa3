namespace JALRINIX.DataService.Modules.SAP.BackorderOverview {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_BackorderOverviewRequest_V1 {
        
        private string customerIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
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
        
        private int parameterRowField;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public int ParameterRow {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_BackorderOverviewResponseRow {
        
        private string centralPharmaNumberField;
        
        private string productNameField;
        
        private decimal quantityField;
        
        private string individualCustomerRequirementField;
        
        private string productInfoCodesField;
        
        private System.DateTime creationDateField;
        
        private string customerOrderNumberField;
        
        private string orderNumberField;
        
        private string orderPositionField;
        
        private string positionTypeField;
        
        private string distributionChannelField;
        
        private string tooltipTextField;
        
        private ct_ProductInfoTextsProductInfoText[] productInfoTextsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string CentralPharmaNumber {
            get {
                return this.centralPharmaNumberField;
            }
            set {
                this.centralPharmaNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ProductName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string IndividualCustomerRequirement {
            get {
                return this.individualCustomerRequirementField;
            }
            set {
                this.individualCustomerRequirementField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ProductInfoCodes {
            get {
                return this.productInfoCodesField;
            }
            set {
                this.productInfoCodesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=5)]
        public System.DateTime CreationDate {
            get {
                return this.creationDateField;
            }
            set {
                this.creationDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string CustomerOrderNumber {
            get {
                return this.customerOrderNumberField;
            }
            set {
                this.customerOrderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string OrderNumber {
            get {
                return this.orderNumberField;
            }
            set {
                this.orderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string OrderPosition {
            get {
                return this.orderPositionField;
            }
            set {
                this.orderPositionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string PositionType {
            get {
                return this.positionTypeField;
            }
            set {
                this.positionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string DistributionChannel {
            get {
                return this.distributionChannelField;
            }
            set {
                this.distributionChannelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string TooltipText {
            get {
                return this.tooltipTextField;
            }
            set {
                this.tooltipTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=12)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ProductInfoText", IsNullable=false)]
        public ct_ProductInfoTextsProductInfoText[] ProductInfoTexts {
            get {
                return this.productInfoTextsField;
            }
            set {
                this.productInfoTextsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ct_ProductInfoTextsProductInfoText {
        
        private string productInfoCodeField;
        
        private string productInfoTextField;
        
        private string externalText1Field;
        
        private string externalText2Field;
        
        private string externalText3Field;
        
        private string externalText4Field;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ProductInfoCode {
            get {
                return this.productInfoCodeField;
            }
            set {
                this.productInfoCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ProductInfoText {
            get {
                return this.productInfoTextField;
            }
            set {
                this.productInfoTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ExternalText1 {
            get {
                return this.externalText1Field;
            }
            set {
                this.externalText1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ExternalText2 {
            get {
                return this.externalText2Field;
            }
            set {
                this.externalText2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ExternalText3 {
            get {
                return this.externalText3Field;
            }
            set {
                this.externalText3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ExternalText4 {
            get {
                return this.externalText4Field;
            }
            set {
                this.externalText4Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class ct_BackorderOverviewResponse_V1 {
        
        private ct_BackorderOverviewResponse_V1Rows rowsField;
        
        private ct_Status statusField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ct_BackorderOverviewResponse_V1Rows Rows {
            get {
                return this.rowsField;
            }
            set {
                this.rowsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ct_Status Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ct_BackorderOverviewResponse_V1Rows {
        
        private ct_BackorderOverviewResponseRow[] rowField;
        
        [System.Xml.Serialization.XmlElementAttribute("Row", Order=0)]
        public ct_BackorderOverviewResponseRow[] Row {
            get {
                return this.rowField;
            }
            set {
                this.rowField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class BackorderOverview_ORequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public ct_BackorderOverviewRequest_V1 BackorderOverviewRequest_V1;
        
        public BackorderOverview_ORequest() {
        }
        
        public BackorderOverview_ORequest(ct_BackorderOverviewRequest_V1 BackorderOverviewRequest_V1) {
            this.BackorderOverviewRequest_V1 = BackorderOverviewRequest_V1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class BackorderOverview_OResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public ct_BackorderOverviewResponse_V1 BackorderOverviewResponse_V1;
        
        public BackorderOverview_OResponse() {
        }
        
        public BackorderOverview_OResponse(ct_BackorderOverviewResponse_V1 BackorderOverviewResponse_V1) {
            this.BackorderOverviewResponse_V1 = BackorderOverviewResponse_V1;
        }
    }
}
