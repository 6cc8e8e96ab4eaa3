using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

#nullable disable

namespace JALRINIX.DataService.Modules.EpharmGh
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ArgeInfoListRequest : typArgeInfoListRequest
    {

        private ArgeInfoListRequestGeneral generalField;

        private ArgeInfoListRequestInfoListRequest infoListRequestField;

        private typSupplierSpecials[] supplierSpecialsField;

        /// <remarks/>
        public ArgeInfoListRequestGeneral General
        {
            get
            {
                return this.generalField;
            }
            set
            {
                this.generalField = value;
            }
        }

        /// <remarks/>
        public ArgeInfoListRequestInfoListRequest InfoListRequest
        {
            get
            {
                return this.infoListRequestField;
            }
            set
            {
                this.infoListRequestField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SupplierSpecials")]
        public typSupplierSpecials[] SupplierSpecials
        {
            get
            {
                return this.supplierSpecialsField;
            }
            set
            {
                this.supplierSpecialsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ArgeInfoListRequestGeneral : typInfoListGeneral
    {

        private typCustomer customerField;

        private typSupplier supplierField;

        /// <remarks/>
        public typCustomer Customer
        {
            get
            {
                return this.customerField;
            }
            set
            {
                this.customerField = value;
            }
        }

        /// <remarks/>
        public typSupplier Supplier
        {
            get
            {
                return this.supplierField;
            }
            set
            {
                this.supplierField = value;
            }
        }
    }
}
