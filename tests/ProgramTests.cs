/*
 * Runs the program with only a language argument and checks the exact JSON error message it prints
 * when no execution mode is given.
 */
using Xunit;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_WithoutMode_PrintsMissingExecutionTypeError()
        {
            var output = TestSupport.RunProgram("-Language", "en-US");

            Assert.Equal("{\"messages\":[{\"buttons\":\"OK\",\"icon\":\"Error\",\"id\":\"1\",\"text\":\"Missing execution type please use -ExcelAddin or -RepairOfficeInterop]\",\"translationtag\":null}],\"retry\":false}",
                         output);
        }
    }
}
