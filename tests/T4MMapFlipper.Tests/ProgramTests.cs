/*
 * Runs the built map flipper end to end through dotnet and checks its printed text, the values in
 * the flipped XML file and how it reports errors. xUnit builds a new instance of the class for
 * each test. So each test gets its own temporary folder, created in the constructor and deleted
 * with all its contents in Dispose. Every test goes through Run, which also checks that the
 * program ended at its closing prompt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace T4MMapFlipper.Tests
{
    // Runs the built program as a child process with standard input redirected, so that its
    // closing Console.ReadKey throws instead of waiting, and reads what it printed and wrote.
    // It runs in a culture that writes a comma for the decimal point.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A GUID name gives each test instance its own folder, so the tests' map.xml files never
        /// collide.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Sets the comma-decimal culture, so a culture-dependent number parse or format in the
            // program would show up in the flipped values.
            start.Environment["LC_ALL"] = "de_DE.UTF-8";
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "T4MMapFlipper.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                // Standard error is drained and ignored; only standard output is checked.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Help, success and error runs alike must reach the closing prompt, or the test
                // fails here.
                Assert.EndsWith("Press any key to exit." + Environment.NewLine, output);
                return output;
            }
        }

        [Theory]
        [InlineData(new object[] { new string[0] })]
        [InlineData(new object[] { new[] { "/?" } })]
        public void HelpIsPrinted(string[] args)
        {
            // Both no arguments and "/?" must print the help text.
            Assert.Contains("The application flips T4M maps.", Run(args));
        }

        [Fact]
        public void MapIsFlippedBesideIt()
        {
            string map = Path.Combine(folder, "map.xml");
            File.WriteAllText(map,
                "<M><P G=\"10.5,2,3\"/>" +
                "<S X=\"100.5\" P=\"1,2,3,4,5.5\"/><S X=\"200\" P=\"1,2,3,4,-6\"/>" +
                "<D><T X=\"300.25\"/><T X=\"350\"/></D>" +
                "<O X=\"400.75\" P=\"7.5,8,9\" C=\"12\"/><O X=\"450\" P=\"-7,8,9\" C=\"15\"/><O X=\"500\" P=\"7,8,9\" C=\"3\"/></M>");

            // The only argument is the map path; the result is expected beside it as
            // map.flipped.xml.
            Assert.Contains("Done flipping map.", Run(map));

            XmlDocument flipped = new XmlDocument();
            flipped.Load(Path.Combine(folder, "map.flipped.xml"));
            string[] Values(string tag, string attribute) =>
                flipped.GetElementsByTagName(tag).Cast<XmlElement>().Select(e => e.GetAttribute(attribute)).ToArray();
            // The first number of G is negated (10.5 becomes -10.5), still written with a dot
            // despite the comma culture.
            Assert.Equal(new[] { "-10.5,2,3" }, Values("P", "G"));
            // X of S, T and O becomes 800 minus the input: 100.5 gives 699.5, 300.25 gives 499.75,
            // 500 gives 300.
            Assert.Equal(new[] { "699.5", "600" }, Values("S", "X"));
            // The fifth number of S's P is negated: 5.5 gives -5.5 and -6 gives 6.
            Assert.Equal(new[] { "1,2,3,4,-5.5", "1,2,3,4,6" }, Values("S", "P"));
            Assert.Equal(new[] { "499.75", "450" }, Values("T", "X"));
            Assert.Equal(new[] { "399.25", "350", "300" }, Values("O", "X"));
            Assert.Equal(new[] { "-7.5,8,9", "7,8,9", "-7,8,9" }, Values("O", "P"));
            // C goes from 12 to 13 and from 15 to 16, while 3 stays 3.
            Assert.Equal(new[] { "13", "16", "3" }, Values("O", "C"));
        }

        /// <summary>
        /// Each case must print the error message: an extra argument, a missing file, or content
        /// that is not XML.
        /// </summary>
        [Theory]
        [InlineData("<M><D/></M>", true)] // two arguments
        [InlineData(null, false)] // a path that does not exist
        [InlineData("not xml", false)] // a file that is not XML
        public void ErrorIsReportedAndNothingWritten(string content, bool extraArgument)
        {
            string map = Path.Combine(folder, "map.xml");
            if (content != null)
            {
                File.WriteAllText(map, content);
            }

            Assert.Contains("An error occurred.", extraArgument ? Run(map, "extra") : Run(map));
            // A failed run must leave no flipped file behind.
            Assert.False(File.Exists(Path.Combine(folder, "map.flipped.xml")));
        }
    }
}
