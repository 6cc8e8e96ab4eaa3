using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>Tests that run the data service in service mode share its port 323 and run one at a time.</summary>
    [CollectionDefinition("DataService port")]
    public class DataServicePort
    {
    }
}
