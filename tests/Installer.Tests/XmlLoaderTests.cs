/*
 * Tests how XmlLoader reads the installer catalog: variables defined under Variables and used as
 * $(Name), setup entries with their URLs, sizes, versions and blurb, package lists, help and data
 * links, and the SetupDefaults flags. Most tests load from a string through Load, which checks the
 * returned flag and discards the error text; one test loads a temp file and one an unreachable
 * URL. The cases cover edge cases: bad values are skipped, repeated blocks merge, and a document
 * without an entry fails.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using C1WebInstallerSpace;
using Xunit;

namespace Installer.Tests
{
    public class XmlLoaderTests
    {
        /// <summary>
        /// expected defaults to true; the error text gathered in the StringBuilder is not checked.
        /// </summary>
        private static XmlLoader Load(string xml, bool expected = true)
        {
            XmlLoader loader = new XmlLoader();
            Assert.Equal(expected, loader.LoadInstallerInfoString(xml, new StringBuilder()));
            return loader;
        }

        [Fact]
        public void LoadsEntriesPackagesAndLinksFromAFileWithVariablesExpanded()
        {
            // GetTempFileName creates the file, and the finally block removes it even if loading
            // fails.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, @"<Installer>
  <Variables><Host>http://localhost/files</Host><Ver>5.2</Ver></Variables>
  <SetupDefaults Help=""0"" Silent=""1"" />
  <SetupEntry Id=""grid"" Name=""Grid $(Ver)"" Version=""$(Ver)"" Installable=""2"" OSVersion=""6.1"" OSVersionName=""Windows 7"">
    <MsiUrl Size=""1000"">$(Host)/grid.msi</MsiUrl>
    <MsiUrl64 Size=""2000"">$(Host)/grid64.msi</MsiUrl64>
    <HelpUrl Size=""300"">$(Host)/grid.chm</HelpUrl>
    <Blurb>
      First line
      __Indented line
    </Blurb>
  </SetupEntry>
  <SetupPackages><Studio>grid,chart</Studio></SetupPackages>
  <ProgramHelp><ProgramHelpUrl>$(Host)/help</ProgramHelpUrl><ProgramHelpSize>800,600</ProgramHelpSize></ProgramHelp>
  <ProgramData><BackgroundImageUrl>$(Host)/bg.png</BackgroundImageUrl><DownloadStatUrl>$(Host)/stat</DownloadStatUrl><LicenseUrl>$(Host)/eula</LicenseUrl></ProgramData>
</Installer>");
            XmlLoader loader = new XmlLoader();
            try
            {
                Assert.True(loader.LoadInstallerInfoFile(path, new StringBuilder()));
            }
            finally
            {
                File.Delete(path);
            }

            XmlLoader.SetupEntry entry = loader.SetupEntries["grid"];
            Assert.Equal("Grid 5.2", entry.Name);
            Assert.Equal("5.2", entry.Version);
            Assert.Equal(2, entry.Installable);
            Assert.Equal(new Version(6, 1), entry.OSVersion);
            Assert.Equal("Windows 7", entry.OSVersionName);
            // $(Host) is replaced inside element text as well as inside attributes.
            Assert.Equal("http://localhost/files/grid.msi", entry.MsiUrl);
            // The Size attributes of MsiUrl, MsiUrl64 and HelpUrl become integers.
            Assert.Equal(new[] { 1000, 2000, 300 }, new[] { entry.MsiSize, entry.MsiSize64, entry.HelpSize });
            // The expected text shows each blurb line trimmed and ended with Environment.NewLine,
            // and the two leading underscores turned into two spaces of indent.
            Assert.Equal("First line" + Environment.NewLine + "  Indented line" + Environment.NewLine, entry.Blurb);
            // The list is split at commas, and the key "STUDIO" finds the element named Studio.
            Assert.Equal(new[] { "grid", "chart" }, loader.Packages["STUDIO"]);
            Assert.Equal("http://localhost/files/help", loader.ProgramHelpUrl);
            // "800,600" is read as width then height.
            Assert.Equal(new Size(800, 600), loader.ProgramHelpSize);
            Assert.Equal("http://localhost/files/bg.png", loader.BackgroundImageUrl);
            Assert.Equal("http://localhost/files/stat", loader.DownloadStatUrl);
            Assert.Equal("http://localhost/files/eula", loader.LicenseUrl);
            // With Silent="1" and Help="0", Silent is the only flag left set.
            Assert.False(loader.GlobalHelp);
            Assert.True(loader.GlobalSilent);
            Assert.False(loader.GlobalInteractive || loader.GlobalDownloadOnly);
        }

        [Fact]
        public void VariablesKeepTheFirstDefinitionAndExpandInOnePassWithTheirOwnCase()
        {
            // The second block's a is not stored, because $(a) below stays literal; a name
            // matching an earlier one without regard to case is dropped.
            XmlLoader loader = Load(@"<Installer>
  <Variables><A>$(B)-a</A><B>b</B><C>c</C></Variables>
  <Variables><a>ignored</a><D>$(C)-d</D></Variables>
  <SetupEntry Id=""e"" Name=""$(A)"" DisplayName=""$(D) $(a)"" Version=""$(c)""><MsiUrl /></SetupEntry>
</Installer>");

            XmlLoader.SetupEntry entry = loader.SetupEntries["e"];
            // A's value names B, which comes later in the walk, so it is expanded too.
            Assert.Equal("b-a", entry.Name);
            // D's value names C, which came earlier, so it stays; $(a) is looked up as "$(A)".
            Assert.Equal("$(C)-d $(a)", entry.DisplayName);
            // The lower-case c matches no stored name, so Version keeps the text as written.
            Assert.Equal("$(c)", entry.Version);
        }

        [Fact]
        public void SetupDefaultsAreExclusiveAndTheLastOneWins()
        {
            // Both attributes say "1", and the later one, DownloadOnly, clears the others.
            XmlLoader lastWins = Load(@"<Installer><SetupDefaults Silent=""1"" DownloadOnly=""1"" /><SetupEntry Id=""e""><MsiUrl /></SetupEntry></Installer>");
            Assert.True(lastWins.GlobalDownloadOnly);
            Assert.False(lastWins.GlobalSilent || lastWins.GlobalInteractive);

            // A "0" clears only its own flag; the other three keep their starting value, which
            // this case shows is true.
            XmlLoader offOnly = Load(@"<Installer><SetupDefaults Interactive=""0"" /><SetupEntry Id=""e""><MsiUrl /></SetupEntry></Installer>");
            Assert.False(offOnly.GlobalInteractive);
            Assert.True(offOnly.GlobalSilent && offOnly.GlobalDownloadOnly && offOnly.GlobalHelp);
        }

        [Fact]
        public void BadEntryValuesAreSkippedAndTheRestLoads()
        {
            XmlLoader loader = Load(@"<Installer>
  <SetupEntry Id=""bad"" Installable=""3"" OSVersion=""not a version"" VSVersion=""14"" Name=""Still loaded"">
    <MsiUrl Size=""big"">http://localhost/a.msi</MsiUrl>
  </SetupEntry>
  <SetupEntry Id=""empty"" Name=""No children"" />
</Installer>");

            // Installable 3 is out of range and falls back to 0; "14" has no minor part, so it
            // cannot be read as a version; "big" gives size 0.
            XmlLoader.SetupEntry entry = loader.SetupEntries["bad"];
            Assert.Equal(0, entry.Installable);
            Assert.Null(entry.OSVersion);
            Assert.Null(entry.VSVersion);
            Assert.Equal("Still loaded", entry.Name);
            Assert.Equal("http://localhost/a.msi", entry.MsiUrl);
            Assert.Equal(0, entry.MsiSize);
            // An entry without a MsiUrl child is not loaded.
            Assert.False(loader.SetupEntries.ContainsKey("empty"));
        }

        [Fact]
        public void PackageListsMergeByBranchWithoutRegardToCase()
        {
            XmlLoader loader = Load(@"<Installer>
  <SetupEntry Id=""e""><MsiUrl /></SetupEntry>
  <SetupPackages><Studio>a,b,a</Studio><Web>w</Web></SetupPackages>
  <SetupPackages><STUDIO>b,c</STUDIO></SetupPackages>
</Installer>");

            // Keys ignore case, so both blocks merge into one list. The repeat within "a,b,a" is
            // kept, but the second block adds only c, the name not already present.
            Assert.Equal(new[] { "a", "b", "a", "c" }, loader.Packages["studio"]);
            Assert.Equal(new[] { "w" }, loader.Packages["web"]);
        }

        [Fact]
        public void AMalformedProgramHelpSizeKeepsThePreviousSize()
        {
            XmlLoader loader = Load(@"<Installer><SetupEntry Id=""e""><MsiUrl /></SetupEntry><ProgramHelp><ProgramHelpSize>800x600</ProgramHelpSize></ProgramHelp></Installer>");

            // 1024 by 768 is the size before any ProgramHelpSize is read; "800x600" has no comma
            // and leaves it unchanged.
            Assert.Equal(new Size(1024, 768), loader.ProgramHelpSize);
        }

        [Fact]
        public void ADocumentWithoutSetupEntryGivesFalse()
        {
            // The packages are read, but with no SetupEntry the load still reports false.
            XmlLoader loader = Load(@"<Installer><SetupPackages><Studio>a</Studio></SetupPackages></Installer>", false);

            Assert.Empty(loader.SetupEntries);
        }

        [Fact]
        public void AFailedHttpLoadGivesFalseAndAMessage()
        {
            StringBuilder errors = new StringBuilder();

            Assert.False(new XmlLoader().LoadInstallerInfoHttp(TestHttpServer.UnusedUrl(), errors));
            // A failed download adds a readable message to the StringBuilder instead of throwing.
            Assert.Contains("Unable to obtain download information at this time", errors.ToString());
        }
    }
}
