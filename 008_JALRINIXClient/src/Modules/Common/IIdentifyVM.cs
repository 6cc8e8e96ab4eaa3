using JALRINIX.Client.Extensions;

using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.Common;
using JALRINIX.Contracts.Wowi;
using JALRINIX.Contracts.Datendienst;

namespace JALRINIX.Client.Modules.Common
{
    public interface IIdentifyVM
    {

        /// <summary>
        /// Compares by key rather than by reference; each implementer defines its key.
        /// </summary>
        bool IsEqualKey(IIdentifyVM other);

        bool EditedWhileFilterActive { get; set; }



    }

}
