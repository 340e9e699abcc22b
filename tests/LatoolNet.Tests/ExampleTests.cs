/*
 * Runs the example program on A.txt and b.txt from the example folder beside the test assembly,
 * capturing what it writes to the console. The expected output is the solution (1, 2).
 */
using System;
using System.IO;
using Xunit;

namespace LatoolNet.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void SolvesTheSystemInTheTwoFiles()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "example");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                LatoolNet.Example.Program.Main(new string[] { Path.Combine(folder, "A.txt"), Path.Combine(folder, "b.txt") });
            }
            finally
            {
                // Restoring Console.Out in finally keeps a failing run from leaving later tests
                // writing into this buffer.
                Console.SetOut(console);
            }
            Assert.Equal("[1.0000]\n[2.0000]\n", output.ToString().Replace("\r", ""));
        }
    }
}
