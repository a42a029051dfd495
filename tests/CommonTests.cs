/*
 * Runs the setup helpers against a Python stub server started for each test instance, and stops it
 * again in Dispose.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Garrotro.ProjectMate.Setup.Tests
{
    public class CommonTests : IDisposable
    {
        private readonly Process server;
        private readonly string connectionString;

        public CommonTests()
        {
            server = Process.Start(new ProcessStartInfo("python3", "sqlserver.py catalogue.json")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs",
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stub's first output line is its port, and this read blocks until it is printed.
            connectionString = "Server=127.0.0.1," + server.StandardOutput.ReadLine() + ";User Id=sa;Password=x";
        }

        public void Dispose()
        {
            // Kill stops the stub after each test.
            server.Kill();
        }

        [Fact]
        public void FillComboLeavesExactlyTheMarkedDatabasesInOrder()
        {
            ComboBox combo = new ComboBox();
            // The stale item checks that filling replaces the list and does not append to it.
            combo.Items.Add("left over");
            Common.FillComboWithExistingDatabases(combo, connectionString);
            Assert.Equal(new[] { "alpha", "Projects [2024]", "zeta" }, combo.Items.Cast<string>());
        }

        [Fact]
        public void GetDataLocationGivesTheFolderOfMastersDataFile()
        {
            Assert.Equal("/var/opt/mssql/data", Common.GetDataLocation(connectionString));
        }
    }
}
