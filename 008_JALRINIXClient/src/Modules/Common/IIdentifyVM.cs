
/*
 * Declares key comparison against another IIdentifyVM plus a settable EditedWhileFilterActive
 * flag.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public interface IIdentifyVM
    {

        bool IsEqualKey(IIdentifyVM other);

        bool EditedWhileFilterActive { get; set; }



    }

}
