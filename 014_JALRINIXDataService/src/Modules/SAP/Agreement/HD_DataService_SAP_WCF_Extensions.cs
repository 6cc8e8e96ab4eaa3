namespace JALRINIX.DataService.Modules.SAP.Agreement
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public class ContractPositionComplexType {
        
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string itemGuidField;
        private string pZNField;
        private string matNrField;
        private string mixGroupField;
        private System.DateTime dateFromField;
        private System.DateTime dateToField;
        private decimal quantityField;
        private bool quantityFieldSpecified;
        private string unitOfMeasureField;
        private decimal maxQuantityField;
        private bool maxQuantityFieldSpecified;
        private string textField;
        private string maktxField;
        private string manufactNameField;
        private string dC_SmartField;
        private string tempBField;
        private string hV_EkoField;
        private string hV_Eko_NextField;
        private string waerlField;
        private decimal aEPField;
        private decimal aEP_NewField;
        private bool aEP_NewFieldSpecified;
        private System.DateTime date_New_ReactField;
        private bool date_New_ReactFieldSpecified;
        private string hV_RezeptzField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime KeyDate {
            get {
                return this.keyDateField;
            }
            set {
                this.keyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=1)]
        public string ConditionContract {
            get {
                return this.conditionContractField;
            }
            set {
                this.conditionContractField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ItemGuid {
            get {
                return this.itemGuidField;
            }
            set {
                this.itemGuidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string PZN {
            get {
                return this.pZNField;
            }
            set {
                this.pZNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string MatNr {
            get {
                return this.matNrField;
            }
            set {
                this.matNrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string MixGroup {
            get {
                return this.mixGroupField;
            }
            set {
                this.mixGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=6)]
        public System.DateTime DateFrom {
            get {
                return this.dateFromField;
            }
            set {
                this.dateFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=7)]
        public System.DateTime DateTo {
            get {
                return this.dateToField;
            }
            set {
                this.dateToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return this.quantityFieldSpecified;
            }
            set {
                this.quantityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string UnitOfMeasure {
            get {
                return this.unitOfMeasureField;
            }
            set {
                this.unitOfMeasureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal MaxQuantity {
            get {
                return this.maxQuantityField;
            }
            set {
                this.maxQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxQuantitySpecified {
            get {
                return this.maxQuantityFieldSpecified;
            }
            set {
                this.maxQuantityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string Maktx {
            get {
                return this.maktxField;
            }
            set {
                this.maktxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string ManufactName {
            get {
                return this.manufactNameField;
            }
            set {
                this.manufactNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public string DC_Smart {
            get {
                return this.dC_SmartField;
            }
            set {
                this.dC_SmartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public string TempB {
            get {
                return this.tempBField;
            }
            set {
                this.tempBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public string HV_Eko {
            get {
                return this.hV_EkoField;
            }
            set {
                this.hV_EkoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public string HV_Eko_Next {
            get {
                return this.hV_Eko_NextField;
            }
            set {
                this.hV_Eko_NextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public string Waerl {
            get {
                return this.waerlField;
            }
            set {
                this.waerlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public decimal AEP {
            get {
                return this.aEPField;
            }
            set {
                this.aEPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public decimal AEP_New {
            get {
                return this.aEP_NewField;
            }
            set {
                this.aEP_NewField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AEP_NewSpecified {
            get {
                return this.aEP_NewFieldSpecified;
            }
            set {
                this.aEP_NewFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=21)]
        public System.DateTime Date_New_React {
            get {
                return this.date_New_ReactField;
            }
            set {
                this.date_New_ReactField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Date_New_ReactSpecified {
            get {
                return this.date_New_ReactFieldSpecified;
            }
            set {
                this.date_New_ReactFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public string HV_Rezeptz {
            get {
                return this.hV_RezeptzField;
            }
            set {
                this.hV_RezeptzField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public class ContractComplexType {
        
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string contractTypeField;
        private string externalNumberField;
        private System.DateTime dateFromField;
        private System.DateTime dateToField;
        private System.DateTime callOffMaxStartField;
        private bool callOffMaxStartFieldSpecified;
        private string collectionPeriodField;
        private bool repeatedField;
        private string groupKeyField;
        private string transfererField;
        private string payoutField;
        private string repeatAllowedField;
        private string callOfTargetsField;
        private decimal minPurchasingAmountField;
        private bool minPurchasingAmountFieldSpecified;
        private string overlapRuleField;
        private string textField;
        private System.DateTime settlDateField;
        private string contractCategoryField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime KeyDate {
            get {
                return this.keyDateField;
            }
            set {
                this.keyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=1)]
        public string ConditionContract {
            get {
                return this.conditionContractField;
            }
            set {
                this.conditionContractField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ContractType {
            get {
                return this.contractTypeField;
            }
            set {
                this.contractTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ExternalNumber {
            get {
                return this.externalNumberField;
            }
            set {
                this.externalNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=4)]
        public System.DateTime DateFrom {
            get {
                return this.dateFromField;
            }
            set {
                this.dateFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=5)]
        public System.DateTime DateTo {
            get {
                return this.dateToField;
            }
            set {
                this.dateToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=6)]
        public System.DateTime CallOffMaxStart {
            get {
                return this.callOffMaxStartField;
            }
            set {
                this.callOffMaxStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CallOffMaxStartSpecified {
            get {
                return this.callOffMaxStartFieldSpecified;
            }
            set {
                this.callOffMaxStartFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=7)]
        public string CollectionPeriod {
            get {
                return this.collectionPeriodField;
            }
            set {
                this.collectionPeriodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool Repeated {
            get {
                return this.repeatedField;
            }
            set {
                this.repeatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string GroupKey {
            get {
                return this.groupKeyField;
            }
            set {
                this.groupKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=10)]
        public string Transferer {
            get {
                return this.transfererField;
            }
            set {
                this.transfererField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string Payout {
            get {
                return this.payoutField;
            }
            set {
                this.payoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=12)]
        public string RepeatAllowed {
            get {
                return this.repeatAllowedField;
            }
            set {
                this.repeatAllowedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string CallOfTargets {
            get {
                return this.callOfTargetsField;
            }
            set {
                this.callOfTargetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public decimal MinPurchasingAmount {
            get {
                return this.minPurchasingAmountField;
            }
            set {
                this.minPurchasingAmountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinPurchasingAmountSpecified {
            get {
                return this.minPurchasingAmountFieldSpecified;
            }
            set {
                this.minPurchasingAmountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=15)]
        public string OverlapRule {
            get {
                return this.overlapRuleField;
            }
            set {
                this.overlapRuleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=17)]
        public System.DateTime SettlDate {
            get {
                return this.settlDateField;
            }
            set {
                this.settlDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public string ContractCategory {
            get {
                return this.contractCategoryField;
            }
            set {
                this.contractCategoryField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint")]
    public class AgreementResponseComplexType {
        
        private System.DateTime keyDateField;
        private string customerNumberField;
        private System.DateTime extractedOnField;
        private bool extractedOnFieldSpecified;
        private ContractComplexType[] contractsField;
        private ContractPositionComplexType[] contractPositionsField;
        private MixGroupComplexType[] mixGroupsField;
        private ConditionComplexType[] conditionsField;
        private ConditionScaleComplexType[] conditionScalesField;
        private SalesOrdersComplexType[] salesOrdersField;
        private ReplacementComplexType[] replacementsField;
        private StatusType statusField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime KeyDate {
            get {
                return this.keyDateField;
            }
            set {
                this.keyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string CustomerNumber {
            get {
                return this.customerNumberField;
            }
            set {
                this.customerNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime ExtractedOn {
            get {
                return this.extractedOnField;
            }
            set {
                this.extractedOnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExtractedOnSpecified {
            get {
                return this.extractedOnFieldSpecified;
            }
            set {
                this.extractedOnFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Contract", IsNullable=false)]
        public ContractComplexType[] Contracts {
            get {
                return this.contractsField;
            }
            set {
                this.contractsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ContractPosition", IsNullable=false)]
        public ContractPositionComplexType[] ContractPositions {
            get {
                return this.contractPositionsField;
            }
            set {
                this.contractPositionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute("MixGroup", IsNullable=false)]
        public MixGroupComplexType[] MixGroups {
            get {
                return this.mixGroupsField;
            }
            set {
                this.mixGroupsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=6)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Condition", IsNullable=false)]
        public ConditionComplexType[] Conditions {
            get {
                return this.conditionsField;
            }
            set {
                this.conditionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ConditionScale", IsNullable=false)]
        public ConditionScaleComplexType[] ConditionScales {
            get {
                return this.conditionScalesField;
            }
            set {
                this.conditionScalesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=8)]
        [System.Xml.Serialization.XmlArrayItemAttribute("SalesOrdersType", IsNullable=false)]
        public SalesOrdersComplexType[] SalesOrders {
            get {
                return this.salesOrdersField;
            }
            set {
                this.salesOrdersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=9)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Replacement", IsNullable=false)]
        public ReplacementComplexType[] Replacements {
            get {
                return this.replacementsField;
            }
            set {
                this.replacementsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public StatusType Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class Agreement_ORequest {
        
        [MessageBodyMemberAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint", Order=0)]
        public JALRINIX.DataService.Modules.SAP.Agreement.AgreementRequestComplexType AgreementRequest;
        
        public Agreement_ORequest() {
        }
        
        public Agreement_ORequest(JALRINIX.DataService.Modules.SAP.Agreement.AgreementRequestComplexType AgreementRequest) {
            this.AgreementRequest = AgreementRequest;
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class Agreement_OResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint", Order=0)]
        public JALRINIX.DataService.Modules.SAP.Agreement.AgreementResponseComplexType AgreementResponse;
        
        public Agreement_OResponse() {
        }
        
        public Agreement_OResponse(JALRINIX.DataService.Modules.SAP.Agreement.AgreementResponseComplexType AgreementResponse) {
            this.AgreementResponse = AgreementResponse;
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [ServiceContractAttribute(Namespace="http://partner.example/ISD0109/OblezaPoint", ConfigurationName="Agreement_O")]
    public interface Agreement_O {
        
        // CODEGEN: Generating message contract since the wrapper name (Agreement_ORequest) of message Agreement_ORequest does not match the default value (Agreement_O)
        [OperationContractAttribute(Action="Agreement_O", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ContractComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ContractPositionComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.MixGroupComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ConditionComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ConditionScaleComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.StatusType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.SalesOrdersComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ReplacementComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.AgreementRequestComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.AgreementResponseComplexType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ConditionType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.OrderType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.PositionType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.MixGroupStatusType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.ReplacementMatNrs))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.DeliveryOrderType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.MixGroupCoverageType[]))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.MixGroupMatNrsType))]
        [ServiceKnownType(typeof(JALRINIX.DataService.Modules.SAP.Agreement.DeliveryOrderPositionType))]
        Agreement_OResponse Agreement_O(Agreement_ORequest request);
        
        [OperationContractAttribute(Action="Agreement_O", ReplyAction="*")]
        System.Threading.Tasks.Task<Agreement_OResponse> Agreement_OAsync(Agreement_ORequest request);
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public interface Agreement_OChannel : Agreement_O, System.ServiceModel.IClientChannel {
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    public class Agreement_OClient : System.ServiceModel.ClientBase<Agreement_O>, Agreement_O {
        
        public Agreement_OClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        Agreement_OResponse Agreement_O.Agreement_O(Agreement_ORequest request) {
            return base.Channel.Agreement_O(request);
        }
        
        public AgreementResponseComplexType Agreement_O(AgreementRequestComplexType AgreementRequest) {
            Agreement_ORequest inValue = new Agreement_ORequest();
            inValue.AgreementRequest = AgreementRequest;
            return ((Agreement_O)(this)).Agreement_O(inValue).AgreementResponse;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Agreement_OResponse> Agreement_O.Agreement_OAsync(Agreement_ORequest request) {
            return base.Channel.Agreement_OAsync(request);
        }
        
        public System.Threading.Tasks.Task<Agreement_OResponse> Agreement_OAsync(AgreementRequestComplexType AgreementRequest) {
            Agreement_ORequest inValue = new Agreement_ORequest();
            inValue.AgreementRequest = AgreementRequest;
            return ((Agreement_O)(this)).Agreement_OAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
