/*
 * Adds a NoDeliveryChannel flag to VertriebswegPoco outside its data contract, equality and copy
 * methods.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;


namespace JALRINIX.Common.Model.Poco
{
    public partial class VertriebswegPoco
    {
        #region Additional Properties

        public bool NoDeliveryChannel { get; set; }

        #endregion
    }
}
