using System;
using System.IO;
using Xunit;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_WithoutMode_PrintsMissingExecutionTypeError()
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(new[] { "-Language", "en-US" });
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Equal("{\"messages\":[{\"buttons\":\"OK\",\"icon\":\"Error\",\"id\":\"1\",\"text\":\"Missing execution type please use -ExcelAddin or -RepairOfficeInterop]\",\"translationtag\":null}],\"retry\":false}",
                         output.ToString().Trim());
        }
    }
}
