using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// The test classes that start the data service in service mode: it listens on the fixed port 323, so they run
    /// one after the other.
    /// </summary>
    [CollectionDefinition("DataService port")]
    public class DataServicePortCollection
    {
    }
}
