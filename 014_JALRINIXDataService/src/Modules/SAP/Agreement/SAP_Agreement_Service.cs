namespace JALRINIX.DataService.Modules.SAP.Agreement
{
    using System;
    using System.Resources;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Windows.Forms;
    using Obleza.DB;
    using System.Net.Http;
    using Microsoft.Extensions.Logging;
    using Sentry;
    using QUAVABEX.Logging;
    using QUAVABEX.WCF;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class AgreementRequestComplexType
    {
        private System.DateTime keyDateField;
        private string customerIdField;
        private AgreementRequestComplexTypeEntity entityField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string CustomerId
        {
            get
            {
                return customerIdField;
            }
            set
            {
                customerIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public AgreementRequestComplexTypeEntity Entity
        {
            get
            {
                return entityField;
            }
            set
            {
                entityField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class StatusType
    {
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
        private bool parameterRowFieldSpecified;
        private string parameterFieldField;
        private string systemField;

        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string MessageType
        {
            get
            {
                return messageTypeField;
            }
            set
            {
                messageTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string MessageClass
        {
            get
            {
                return messageClassField;
            }
            set
            {
                messageClassField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string MessageNumber
        {
            get
            {
                return messageNumberField;
            }
            set
            {
                messageNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string MessageText
        {
            get
            {
                return messageTextField;
            }
            set
            {
                messageTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string LogNumber
        {
            get
            {
                return logNumberField;
            }
            set
            {
                logNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string LogMessageNumber
        {
            get
            {
                return logMessageNumberField;
            }
            set
            {
                logMessageNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public string MessageVariable1
        {
            get
            {
                return messageVariable1Field;
            }
            set
            {
                messageVariable1Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public string MessageVariable2
        {
            get
            {
                return messageVariable2Field;
            }
            set
            {
                messageVariable2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public string MessageVariable3
        {
            get
            {
                return messageVariable3Field;
            }
            set
            {
                messageVariable3Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public string MessageVariable4
        {
            get
            {
                return messageVariable4Field;
            }
            set
            {
                messageVariable4Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
        public string ParameterName
        {
            get
            {
                return parameterNameField;
            }
            set
            {
                parameterNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 11)]
        public int ParameterRow
        {
            get
            {
                return parameterRowField;
            }
            set
            {
                parameterRowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParameterRowSpecified
        {
            get
            {
                return parameterRowFieldSpecified;
            }
            set
            {
                parameterRowFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
        public string ParameterField
        {
            get
            {
                return parameterFieldField;
            }
            set
            {
                parameterFieldField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 13)]
        public string System
        {
            get
            {
                return systemField;
            }
            set
            {
                systemField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class ReplacementComplexType
    {
        private System.DateTime keyDateField;
        private string articleEnteredField;
        private string articleEnteredTextField;
        private string pZN_enteredField;
        private string articleFoundField;
        private string articleFoundTextField;
        private string pZN_foundField;
        private ReplacementComplexTypeType typeField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string ArticleEntered
        {
            get
            {
                return articleEnteredField;
            }
            set
            {
                articleEnteredField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string ArticleEnteredText
        {
            get
            {
                return articleEnteredTextField;
            }
            set
            {
                articleEnteredTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string PZN_entered
        {
            get
            {
                return pZN_enteredField;
            }
            set
            {
                pZN_enteredField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string ArticleFound
        {
            get
            {
                return articleFoundField;
            }
            set
            {
                articleFoundField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string ArticleFoundText
        {
            get
            {
                return articleFoundTextField;
            }
            set
            {
                articleFoundTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public string PZN_found
        {
            get
            {
                return pZN_foundField;
            }
            set
            {
                pZN_foundField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public ReplacementComplexTypeType Type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class SalesOrdersComplexType
    {
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string customerNumberField;
        private string orderNumberField;
        private string orderPositionField;
        private string matnrField;
        private string pZNField;
        private System.DateTime orderDateField;
        private decimal billedQtyField;
        private decimal purchasingAmountField;
        private string transfererField;
        private decimal purchasingDiscountField;
        private bool purchasingDiscountFieldSpecified;
        private decimal purchasingDiscount_SettledField;
        private bool purchasingDiscount_SettledFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 1)]
        public string ConditionContract
        {
            get
            {
                return conditionContractField;
            }
            set
            {
                conditionContractField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string CustomerNumber
        {
            get
            {
                return customerNumberField;
            }
            set
            {
                customerNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string OrderNumber
        {
            get
            {
                return orderNumberField;
            }
            set
            {
                orderNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string OrderPosition
        {
            get
            {
                return orderPositionField;
            }
            set
            {
                orderPositionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string Matnr
        {
            get
            {
                return matnrField;
            }
            set
            {
                matnrField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public string PZN
        {
            get
            {
                return pZNField;
            }
            set
            {
                pZNField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 7)]
        public System.DateTime OrderDate
        {
            get
            {
                return orderDateField;
            }
            set
            {
                orderDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public decimal BilledQty
        {
            get
            {
                return billedQtyField;
            }
            set
            {
                billedQtyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public decimal PurchasingAmount
        {
            get
            {
                return purchasingAmountField;
            }
            set
            {
                purchasingAmountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
        public string Transferer
        {
            get
            {
                return transfererField;
            }
            set
            {
                transfererField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 11)]
        public decimal PurchasingDiscount
        {
            get
            {
                return purchasingDiscountField;
            }
            set
            {
                purchasingDiscountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PurchasingDiscountSpecified
        {
            get
            {
                return purchasingDiscountFieldSpecified;
            }
            set
            {
                purchasingDiscountFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
        public decimal PurchasingDiscount_Settled
        {
            get
            {
                return purchasingDiscount_SettledField;
            }
            set
            {
                purchasingDiscount_SettledField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PurchasingDiscount_SettledSpecified
        {
            get
            {
                return purchasingDiscount_SettledFieldSpecified;
            }
            set
            {
                purchasingDiscount_SettledFieldSpecified = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class ConditionScaleComplexType
    {
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string customerNumberField;
        private string mixGroupField;
        private string matnrField;
        private System.DateTime dateFromField;
        private System.DateTime dateToField;
        private string lineNumberField;
        private decimal scaleQuantityField;
        private bool scaleQuantityFieldSpecified;
        private decimal scaleValueField;
        private bool scaleValueFieldSpecified;
        private decimal discountFactorField;
        private bool discountFactorFieldSpecified;
        private decimal discountFixedPriceField;
        private bool discountFixedPriceFieldSpecified;
        private decimal discountAmountField;
        private bool discountAmountFieldSpecified;
        private decimal freeGoodsQtyField;
        private bool freeGoodsQtyFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 1)]
        public string ConditionContract
        {
            get
            {
                return conditionContractField;
            }
            set
            {
                conditionContractField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string CustomerNumber
        {
            get
            {
                return customerNumberField;
            }
            set
            {
                customerNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string MixGroup
        {
            get
            {
                return mixGroupField;
            }
            set
            {
                mixGroupField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string Matnr
        {
            get
            {
                return matnrField;
            }
            set
            {
                matnrField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 5)]
        public System.DateTime DateFrom
        {
            get
            {
                return dateFromField;
            }
            set
            {
                dateFromField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 6)]
        public System.DateTime DateTo
        {
            get
            {
                return dateToField;
            }
            set
            {
                dateToField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 7)]
        public string LineNumber
        {
            get
            {
                return lineNumberField;
            }
            set
            {
                lineNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public decimal ScaleQuantity
        {
            get
            {
                return scaleQuantityField;
            }
            set
            {
                scaleQuantityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScaleQuantitySpecified
        {
            get
            {
                return scaleQuantityFieldSpecified;
            }
            set
            {
                scaleQuantityFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public decimal ScaleValue
        {
            get
            {
                return scaleValueField;
            }
            set
            {
                scaleValueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScaleValueSpecified
        {
            get
            {
                return scaleValueFieldSpecified;
            }
            set
            {
                scaleValueFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
        public decimal DiscountFactor
        {
            get
            {
                return discountFactorField;
            }
            set
            {
                discountFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountFactorSpecified
        {
            get
            {
                return discountFactorFieldSpecified;
            }
            set
            {
                discountFactorFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 11)]
        public decimal DiscountFixedPrice
        {
            get
            {
                return discountFixedPriceField;
            }
            set
            {
                discountFixedPriceField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountFixedPriceSpecified
        {
            get
            {
                return discountFixedPriceFieldSpecified;
            }
            set
            {
                discountFixedPriceFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
        public decimal DiscountAmount
        {
            get
            {
                return discountAmountField;
            }
            set
            {
                discountAmountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmountSpecified
        {
            get
            {
                return discountAmountFieldSpecified;
            }
            set
            {
                discountAmountFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 13)]
        public decimal FreeGoodsQty
        {
            get
            {
                return freeGoodsQtyField;
            }
            set
            {
                freeGoodsQtyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeGoodsQtySpecified
        {
            get
            {
                return freeGoodsQtyFieldSpecified;
            }
            set
            {
                freeGoodsQtyFieldSpecified = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class ConditionComplexType
    {
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string customerNumberField;
        private string mixGroupField;
        private string matnrField;
        private System.DateTime dateFromField;
        private System.DateTime dateToField;
        private string conditionRecordNumberField;
        private bool repeatedField;
        private ConditionComplexTypeDiscountType discountTypeField;
        private string sub_ConditionContractField;
        private System.DateTime sub_DateFromField;
        private bool sub_DateFromFieldSpecified;
        private System.DateTime sub_DateToField;
        private bool sub_DateToFieldSpecified;
        private string repeatMinDaysField;
        private string repeatCountField;
        private bool autoCloseField;
        private bool autoCloseFieldSpecified;
        private string callOffMatnrField;
        private string stockUpRulesField;
        private string callOffQtyTotalField;
        private decimal stockUpFactorField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 1)]
        public string ConditionContract
        {
            get
            {
                return conditionContractField;
            }
            set
            {
                conditionContractField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string CustomerNumber
        {
            get
            {
                return customerNumberField;
            }
            set
            {
                customerNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string MixGroup
        {
            get
            {
                return mixGroupField;
            }
            set
            {
                mixGroupField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string Matnr
        {
            get
            {
                return matnrField;
            }
            set
            {
                matnrField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 5)]
        public System.DateTime DateFrom
        {
            get
            {
                return dateFromField;
            }
            set
            {
                dateFromField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 6)]
        public System.DateTime DateTo
        {
            get
            {
                return dateToField;
            }
            set
            {
                dateToField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public string ConditionRecordNumber
        {
            get
            {
                return conditionRecordNumberField;
            }
            set
            {
                conditionRecordNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public bool Repeated
        {
            get
            {
                return repeatedField;
            }
            set
            {
                repeatedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public ConditionComplexTypeDiscountType DiscountType
        {
            get
            {
                return discountTypeField;
            }
            set
            {
                discountTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 10)]
        public string Sub_ConditionContract
        {
            get
            {
                return sub_ConditionContractField;
            }
            set
            {
                sub_ConditionContractField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 11)]
        public System.DateTime Sub_DateFrom
        {
            get
            {
                return sub_DateFromField;
            }
            set
            {
                sub_DateFromField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Sub_DateFromSpecified
        {
            get
            {
                return sub_DateFromFieldSpecified;
            }
            set
            {
                sub_DateFromFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 12)]
        public System.DateTime Sub_DateTo
        {
            get
            {
                return sub_DateToField;
            }
            set
            {
                sub_DateToField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Sub_DateToSpecified
        {
            get
            {
                return sub_DateToFieldSpecified;
            }
            set
            {
                sub_DateToFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 13)]
        public string RepeatMinDays
        {
            get
            {
                return repeatMinDaysField;
            }
            set
            {
                repeatMinDaysField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 14)]
        public string RepeatCount
        {
            get
            {
                return repeatCountField;
            }
            set
            {
                repeatCountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 15)]
        public bool AutoClose
        {
            get
            {
                return autoCloseField;
            }
            set
            {
                autoCloseField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoCloseSpecified
        {
            get
            {
                return autoCloseFieldSpecified;
            }
            set
            {
                autoCloseFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 16)]
        public string CallOffMatnr
        {
            get
            {
                return callOffMatnrField;
            }
            set
            {
                callOffMatnrField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 17)]
        public string StockUpRules
        {
            get
            {
                return stockUpRulesField;
            }
            set
            {
                stockUpRulesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 18)]
        public string CallOffQtyTotal
        {
            get
            {
                return callOffQtyTotalField;
            }
            set
            {
                callOffQtyTotalField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 19)]
        public decimal StockUpFactor
        {
            get
            {
                return stockUpFactorField;
            }
            set
            {
                stockUpFactorField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://partner.example/ISD0109/OblezaPoint")] // 20210727 #23705 Anpassung Namespaces an HP-Server-Namespace
    public class MixGroupComplexType
    {
        private System.DateTime keyDateField;
        private string conditionContractField;
        private string mixGroupField;
        private System.DateTime dateFromField;
        private System.DateTime dateToField;
        private bool repeatedField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 0)]
        public System.DateTime KeyDate
        {
            get
            {
                return keyDateField;
            }
            set
            {
                keyDateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 1)]
        public string ConditionContract
        {
            get
            {
                return conditionContractField;
            }
            set
            {
                conditionContractField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string MixGroup
        {
            get
            {
                return mixGroupField;
            }
            set
            {
                mixGroupField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 3)]
        public System.DateTime DateFrom
        {
            get
            {
                return dateFromField;
            }
            set
            {
                dateFromField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "date", Order = 4)]
        public System.DateTime DateTo
        {
            get
            {
                return dateToField;
            }
            set
            {
                dateToField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public bool Repeated
        {
            get
            {
                return repeatedField;
            }
            set
            {
                repeatedField = value;
            }
        }
    }
}
