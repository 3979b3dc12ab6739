/*
 * Tests run the built KB4 program as a child process inside a fresh temporary directory, then
 * check its exit code, its console output and the file it writes. Two tests convert the same
 * two-string sample in each direction, so together they check a round trip between the binary
 * table and its text dump. The rest check the usage text and the error exits for malformed text
 * input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace KB4
{
    public class KB4Tests : IDisposable
    {
        /// <summary>
        /// Each string section in the text form ends with this dash line.
        /// </summary>
        const string Dashes = "----------------------------------------";

        // Two strings: the first holds one-byte letters, a space, a two-byte letter (é), a tab, a
        // two-byte code with no table entry, a newline, 0xF5 with a zero parameter, 0xF0, 0xFF and
        // a last letter; the second is empty.
        static readonly byte[] SampleBin =
        {
            0x08, 0x00, 0x00, 0x00, 0x17, 0x00, 0x00, 0x00,
            0x21, 0x22, 0xFC, 0xC8, 0x29, 0xFD, 0xC9, 0xFF, 0xFE, 0xF5, 0x00, 0xF0, 0xFF, 0x23, 0x00,
            0x00
        };

        /// <summary>
        /// The text form expected for SampleBin has a header line with the string count, a star
        /// line, and then, for each string, its bracketed four-digit index, its text and a dash
        /// line; the empty second string leaves a blank line.
        /// </summary>
        static readonly string SampleXml =
            "TOTAL_STRING:0002\n******************************\n" +
            "[0000]\nAB é\t<C9FF/>\n<F500/><choice/>\n<nextpage/>\nC\n" + Dashes + "\n" +
            "[0001]\n\n" + Dashes + "\n";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory, and
        /// Dispose deletes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "kb4-" + Guid.NewGuid().ToString("N"));

        public KB4Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Starts the built program with standard input closed and returns its exit code and output.
        (int, string) Run(params string[] args)
        {
            // The working directory is the test directory, so relative names such as t.bin resolve
            // there and the output file lands beside the input.
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "KB4.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Close();
                // Reading all output before waiting avoids a deadlock if the pipe buffer fills.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        [Fact]
        public void BinWritesTheNumberedDump()
        {
            File.WriteAllBytes(Path.Combine(dir, "t.bin"), SampleBin);
            var (code, output) = Run("-bin", "t.bin");
            Assert.Equal(0, code);
            Assert.Equal("Done!\n", output);
            Assert.Equal(SampleXml, File.ReadAllText(Path.Combine(dir, "t.xml"), Encoding.UTF8));
        }

        [Fact]
        public void XmlWritesTheBinaryTable()
        {
            File.WriteAllText(Path.Combine(dir, "t.xml"), SampleXml, new UTF8Encoding(false));
            var (code, output) = Run("-xml", "t.xml");
            Assert.Equal(0, code);
            // Before Done!, the program prints the count from the TOTAL_STRING header.
            Assert.Equal("2\nDone!\n", output);
            Assert.Equal(SampleBin, File.ReadAllBytes(Path.Combine(dir, "t.bin")));
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintTheUsage()
        {
            var (code, output) = Run("-bin");
            Assert.Equal(0, code);
            // Missing arguments still exit with 0, and other text may follow the usage lines.
            Assert.StartsWith("Error!!\nbin to xml : KB4.exe -bin [filename].bin\nxml to bin : KB4.exe -xml [filename].xml\n", output);
        }

        /// <summary>
        /// The three cases are a count that is not hexadecimal, an index of 0002 where 1 is
        /// expected, and a character with no table entry.
        /// </summary>
        [Theory]
        [InlineData("TOTAL_STRING:00X1\n***\n[0000]\nA\n", "Broken index string\nt.xml\n")]
        [InlineData("TOTAL_STRING:0002\n***\n[0000]\nA\n" + Dashes + "\n[0002]\nB\n", "2\nBroken index string!!\nt.xml\nIndex:1\n")]
        [InlineData("TOTAL_STRING:0001\n***\n[0000]\nA£\n", "1\nUndefined char table!!\n£\n")]
        public void XmlStopsOnBrokenInput(string head, string message)
        {
            // Every case gets a closing dash line, so each one fails only on its own flaw.
            File.WriteAllText(Path.Combine(dir, "t.xml"), head + Dashes + "\n", new UTF8Encoding(false));
            var (code, output) = Run("-xml", "t.xml");
            Assert.Equal(1, code);
            Assert.Equal(message, output);
        }
    }
}
