using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// The test classes that start the data service in service mode (port 323, and the stand-in data
    /// folder set for the test process) run one after another.
    /// </summary>
    [CollectionDefinition("DataService port")]
    public class DataServicePortCollection
    {
    }
}
