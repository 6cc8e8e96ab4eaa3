// Types that the Agreement_O contract names as known types; nothing reads their members.
#nullable disable

namespace JALRINIX.DataService.Modules.SAP.Agreement
{
    public class ConditionType { }
    public class OrderType { }
    public class PositionType { }
    public class MixGroupStatusType { }
    public class ReplacementMatNrs { }
    public class DeliveryOrderType { }
    public class MixGroupCoverageType { }
    public class MixGroupMatNrsType { }
    public class DeliveryOrderPositionType { }
}
