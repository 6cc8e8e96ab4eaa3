using Xunit;

namespace JALRINIX.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void A_program_that_cannot_be_started_gives_the_error_as_output()
        {
            var output = Helper.StartProcessReturnStdOut("jalrinix-no-such-program", "use", 30000);

            Assert.StartsWith("Fehler beim Ausführen des Prozesses: \r\n", output);
        }
    }
}
