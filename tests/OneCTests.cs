/*
 * These tests cover OneCBase: reading the two ibases.v8i lists, parsing connect strings, and
 * equality. They also cover OneCConfigurationElement, which loads 1CConfigs.xml from a folder or
 * falls back to an embedded list, and ListViewConfigurationItem's edition columns. Each test
 * writes its fixtures into its own temporary folder, which Dispose deletes. The bases test points
 * XDG_CONFIG_HOME at that folder and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alnotor.ZalvaVik.Desktop;
using InstallWizard.SampleWizard;
using Xunit;

namespace Alnotor.Tests
{
    public class OneCTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "onectests_" + Guid.NewGuid().ToString("N"));

        public OneCTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        void WriteFile(string relativePath, params string[] lines)
        {
            string path = Path.Combine(dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Under Mono the application data folder is XDG_CONFIG_HOME.
        /// </summary>
        [Fact]
        public void ListsTheInstalledBasesOfBothFiles()
        {
            // Bases from the 1Cv81 list are labelled "(8.1)". 1CEStart bases are labelled with
            // their Version line, or "(8.2/8.3)" when they have none.
            WriteFile("1C/1Cv81/ibases.v8i", "[Old]", "Connect=File=\"/bases/old\";");
            // The Version line may come before or after Connect. "[Broken" has no closing bracket,
            // so it starts no new base: its Connect line yields a second base still named "Plain",
            // with the broken path.
            WriteFile("1C/1CEStart/ibases.v8i",
                "[Shop]", "Version=8.3.10", "Connect=Srvr=\"host\";Ref=\"shop\";",
                "[Web]", "Connect=ws=\"http://localhost/base\";", "Version=8.3.12",
                "[Plain]", "Connect=File=\"/bases/plain\";",
                "[Broken", "Connect=File=\"/bases/broken\";");
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The variable is process-wide, so the saved value is put back in finally even when an
            // assertion fails.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                List<OneCBase> bases = OneCBase.GetInstalledBases();
                Assert.Equal(new[] { "(8.1) Old", "(8.3.10) Shop", "(8.3.12) Web", "(8.2/8.3) Plain", "(8.2/8.3) Plain" },
                    bases.Select(b => b.ToString()));
                // For an 8.1 base, Path keeps the raw connect string.
                Assert.Equal("File=\"/bases/old\";", bases[0].Path);
                Assert.Equal("/bases/broken", bases[4].ConnectionString);

                // With false, only 4 of the 5 entries are returned.
                Assert.Equal(4, OneCBase.GetInstalledBases(false).Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            }
        }

        [Fact]
        public void ReadsTheConnectString()
        {
            string server, dataBase;
            // Values must be quoted and end with a quote. An unterminated File value gives an
            // empty dataBase, and an unterminated Ref gives an empty server too.
            OneCBase.GetServerAndDataBase("Srvr=\"host\";Ref=\"shop\";", out server, out dataBase);
            Assert.Equal("host", server);
            Assert.Equal("shop", dataBase);
            OneCBase.GetServerAndDataBase("File=\"/bases/a\";", out server, out dataBase);
            Assert.Equal("", server);
            Assert.Equal("/bases/a", dataBase);
            OneCBase.GetServerAndDataBase("File=\"/bases/a;", out server, out dataBase);
            Assert.Equal("", dataBase);
            OneCBase.GetServerAndDataBase("Srvr=\"host\";Ref=\"shop;", out server, out dataBase);
            Assert.Equal("", server);

            // Keys match without regard to case ("SRVR"). A server base's ConnectionString is
            // "server\base".
            OneCBase serverBase = new OneCBase("Shop", "SRVR=\"host\";Ref=\"shop\";");
            Assert.True(serverBase.IsServer);
            Assert.False(serverBase.IsWeb);
            Assert.Equal("host\\shop", serverBase.ConnectionString);
            // A server without Ref gives an empty ConnectionString.
            Assert.Equal("", new OneCBase("Half", "Srvr=\"host\";").ConnectionString);

            OneCBase webBase = new OneCBase("Web", "WS=\"http://localhost/base\";");
            Assert.True(webBase.IsWeb);
            Assert.False(webBase.IsServer);
            Assert.Equal("http://localhost/base", webBase.ConnectionString);
            Assert.False(new OneCBase("None", null).IsServer);

            OneCBase sameServer = new OneCBase("Other name", "SRVR=\"host\";Ref=\"shop\";");
            // Equality and hash code ignore the name and compare the connect string exactly. The
            // same string spelled "Srvr" instead of "SRVR" is therefore not equal.
            Assert.Equal(serverBase, sameServer);
            Assert.Equal(serverBase.GetHashCode(), sameServer.GetHashCode());
            Assert.NotEqual(serverBase, new OneCBase("Shop", "Srvr=\"host\";Ref=\"shop\";"));
        }

        [Fact]
        public void ReadsTheConfigurationsOfAFolder()
        {
            // Configs lacking a name or an id are skipped. Only Support children count as
            // editions, and a missing TemplateName reads as an empty string.
            WriteFile("1CConfigs.xml",
                "<Configs>",
                "  <Config id='no-name' />",
                "  <Config name='No id' />",
                "  <Config name='Shop' id='shop' OneCConfigName='Retail' OneCConfigVersion='2.3' MainFilePath='shop.epf' SettingsFile='shop.xml' OnlineSupport='True' BatchSupport='False'>",
                "    <Support TemplateName='mini.dt'>Mini</Support>",
                "    <Support>Adv</Support>",
                "    <Note>not an edition</Note>",
                "  </Config>",
                "  <Config name='Lower case' id='lower' OnlineSupport='true' BatchSupport='false' />",
                "</Configs>");

            List<OneCConfigurationElement> list;
            // Another reader holds the file open; loading only reads it.
            using (File.Open(Path.Combine(dir, "1CConfigs.xml"), FileMode.Open, FileAccess.Read, FileShare.Read))
                list = OneCConfigurationElement.GetAvaliableList(dir);

            Assert.Equal(new[] { "Shop", "Lower case" }, list.Select(e => e.Name));
            OneCConfigurationElement shop = list[0];
            Assert.Equal("shop", shop.ID);
            Assert.Equal("Retail", shop.OneCConfigName);
            Assert.Equal("2.3", shop.OneCConfigVersion);
            Assert.Equal("shop.epf", shop.MainFilePath);
            Assert.Equal("shop.xml", shop.SettingsFile);
            Assert.True(shop.OnlineSupport);
            Assert.False(shop.BatchSupport);
            Assert.Equal(new[] { "Mini:mini.dt", "Adv:" }, shop.SupportTypes.Select(t => t.Name + ":" + t.TemplateName));
            Assert.False(list[1].OnlineSupport);
            Assert.True(list[1].BatchSupport);
            Assert.Empty(list[1].SupportTypes);
        }

        [Fact]
        public void ReadsTheEmbeddedConfigurationsWithoutAFile()
        {
            // With no 1CConfigs.xml in the folder, the built-in list is used. Every entry in it
            // has a name and an id.
            List<OneCConfigurationElement> list = OneCConfigurationElement.GetAvaliableList(dir);

            Assert.NotEmpty(list);
            Assert.All(list, e => Assert.False(string.IsNullOrEmpty(e.Name) || string.IsNullOrEmpty(e.ID)));
            Assert.Contains(list, e => e.SupportTypes.Count > 0);
        }

        [Fact]
        public void ShowsTheEditionsAsSubItems()
        {
            // SupportTypes is already a usable collection on a new element.
            OneCConfigurationElement element = new OneCConfigurationElement { Name = "Shop" };
            element.SupportTypes.Add(new SupportedTypes { Name = "Adv", TemplateName = "adv.dt" });
            element.SupportTypes.Add(new SupportedTypes { Name = "Full", TemplateName = "full.dt" });
            element.SupportTypes.Add(new SupportedTypes { Name = "mini" });

            // Edition names are compared with case: "mini" does not set the Mini column, so its
            // template stays null. Adv and Full fill the last two of the four columns.
            ListViewConfigurationItem row = new ListViewConfigurationItem(element, true);
            Assert.Equal("Shop", row.Text);
            Assert.Equal(new[] { false, false, true, true },
                row.SubItems.Cast<object>().Skip(1).Select(s => ((ListViewSubItemBool)s).IsTrue));
            Assert.Equal("adv.dt", row.Shop15AdvTemplate);
            Assert.Equal("full.dt", row.Shop15FullTemplate);
            Assert.Null(row.Shop15MiniTemplate);

            // Without the second argument, the row has 4 sub-items, yet the edition flags are
            // still set.
            ListViewConfigurationItem shortRow = new ListViewConfigurationItem(element);
            Assert.Equal(4, shortRow.SubItems.Count);
            Assert.True(shortRow.Shop15Full);
        }
    }
}
