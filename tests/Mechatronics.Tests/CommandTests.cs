/*
 * Tests for the data update commands, each run against a fresh project built in a temporary
 * folder. StartOnProject creates the two SQLite databases from scripts, writes the project file,
 * makes it the host's active project, optionally links a mechatronics project and initializes the
 * plug-in. Each test then calls a Commands method or a ClientApp link call. It checks the active
 * design, the linked project as a second client sees it, the text captured by Output, or the
 * synchronization log. Parallel runs are disabled because the tests share process-wide state:
 * Console.Out, an environment variable, host system variables and the active document.
 */
using System.Collections.ObjectModel;
using Autodesk.Electrical.Mechatronics;
using Autodesk.Electrical.Project;
using Autodesk.Mechatronics.Core;
using Microsoft.Data.Sqlite;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mechatronics.Tests
{
    /// <summary>
    /// The data update commands as the host runs them: the plug-in started, a test project active in the host
    /// (project file, project database and catalog beside it), the command method called.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Makes proj.wdp with proj.mdb and proj_cat.mdb (from the scripts) the active project, linked to
        /// the mechatronics project "mech" beside it when asked, and starts the plug-in; ApplicationData is that folder too.
        /// </summary>
        static Project StartOnProject(bool linked)
        {
            // A new GUID-named folder per call keeps each project's files apart, including the two
            // projects built in one test.
            string dir = Path.Combine(Path.GetTempPath(), "Mechatronics.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CreateDb(Path.Combine(dir, "proj.mdb"), "project.sql");
            CreateDb(Path.Combine(dir, "proj_cat.mdb"), "catalog.sql");
            string wdp = Path.Combine(dir, "proj.wdp");
            // The project file lists its drawings one per line; the sync test expects them back in
            // this order.
            File.WriteAllLines(wdp, new[] { "SCH01.DWG", "PNL01.DWG" });
            // On non-Windows .NET, Environment.GetFolderPath(ApplicationData) resolves from
            // XDG_CONFIG_HOME. That is how the log test finds the log inside this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir); // ApplicationData (the synchronization log) here
            // The location view is off while the project is activated and the plug-in initializes,
            // so nothing is refreshed and the design starts empty.
            AcadApp.SetSystemVariable("AELOCATIONVIEW", 0);
            // Setting this Lisp symbol to the project file is what makes GetActiveProject on the
            // next line return this project.
            AcadApp.DocumentManager.MdiActiveDocument.SetLispSymbol("GBL_wd_prj", wdp);
            Project prj = ProjectManager.GetInstance().GetActiveProject();
            // Only linked projects get the "mech" mechatronics project, and its creation must
            // succeed or the test stops here.
            if (linked)
                Assert.Equal(ClientApp.ErrorCode.Succeed, ClientApp.CreateMtProject("mech", dir, prj));
            new ClientExtApp().Initialize();
            // Turned back on only after Initialize, so the commands under test run with the
            // location view on.
            AcadApp.SetSystemVariable("AELOCATIONVIEW", 1);
            return prj;
        }

        /// <summary>
        /// Runs the whole script as one command, so each script must be valid as a single batch.
        /// Pooling is off so disposing the connection closes the file before the host opens it.
        /// </summary>
        static void CreateDb(string path, string script)
        {
            using (var conn = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                // The scripts are read from the test output folder, not the working directory.
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Read on every access, so after StartOnProject it reflects the design of the newly active
        /// application.
        /// </summary>
        static Design ActiveDesign => ApplicationMgr.Instance.ActiveApplication.CurrentDesign;

        /// <summary>
        /// What a command writes to the host's command line.
        /// </summary>
        static string Output(Action command)
        {
            // Console.Out is swapped for a buffer while the command runs.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                command();
            }
            finally
            {
                // Restored in finally, so a throwing command does not leave later tests writing
                // into a dead buffer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void AEMTRELOAD_puts_the_project_database_into_the_mechatronics_design()
        {
            StartOnProject(linked: true);
            Assert.Empty(ActiveDesign.GetComponents()); // the location view was off at start: nothing refreshed

            new Commands().ReloadMT();

            var comps = ActiveDesign.GetComponents();
            // Names are sorted before comparing, so the order the design returns components in
            // does not matter.
            Assert.Equal(new[] { "CR1", "PLC1", "TB1" }, comps.Select(c => c.Name).OrderBy(n => n));
            Component cr1 = comps.Single(c => c.Name == "CR1");
            Assert.Equal(("700-P200A1", "AB", "CONTROL RELAY", "CR", "PLANT", "CAB1"),
                         (cr1.CatalogNumber, cr1.Manufacturer, cr1.Description1, cr1.Category, cr1.Location.InstallationCode, cr1.Location.LocationCode));
            // coil pins by their numbers, the contact's pins after them
            Assert.Equal(new[] { "1 A1", "2 A2", "3 13", "4 14" },
                         Enumerable.Range(0, 4).Select(i => cr1.get_PinAt((uint)i)).Select(p => p.Position + " " + p.Name));
            Component plc = comps.Single(c => c.Name == "PLC1"); // a pin drawn twice stays one pin
            Assert.Equal(new[] { "1 I:0/0", "2 I:0/1" }, Enumerable.Range(0, 2).Select(i => plc.get_PinAt((uint)i)).Select(p => p.Position + " " + p.Address));
            var tb1 = Assert.IsType<Terminal>(comps.Single(c => c.Name == "TB1"));
            Assert.Equal(new[] { "1 L1", "2 L2" }, Enumerable.Range(0, tb1.NumOfLevels).Select(i => tb1.get_LevelAt((uint)i)).Select(l => l.Number + " " + l.Label));

            // Exactly one wire named "101" must be attached to CR1.
            var wire = Assert.Single(ActiveDesign.GetWires<DirectedWire>(cr1.Id, false), w => w.Name == "101");
            Assert.Equal(("RED", "2.5", "RED_2.5"), (wire.Color, wire.Gauge, wire.CatalogNumber));
            // Only the local part of the ids is compared.
            Assert.Equal(tb1.Id.LocalId, wire.ToCompId.LocalId);
        }

        [Fact]
        public void AEMTSYNC_publishes_the_drawings_to_the_linked_project()
        {
            Project prj = StartOnProject(linked: true);

            new Commands().SyncMT();

            // the mechanical side opens the link file and synchronizes: it sees this project and its drawings
            string mtPath = "", key = "";
            // Returns true only while the project is linked, and fills mtPath with the link file's
            // path.
            Assert.True(prj.GetProjectData(ref mtPath, ref key, false));
            using (var peer = new ACEApplication())
            {
                // A distinct local GUID in shared mode makes this ACEApplication act as a second
                // client of the same link file.
                peer.SetProjectLocalGUID("mechanical side");
                peer.SetProjectActivateMode(ProjectActivateMode.Shared);
                Assert.True(peer.OpenProject(Path.GetFileName(mtPath), Path.GetDirectoryName(mtPath)));
                // The snapshot sync pulls in what SyncMT published.
                Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, peer.syncSnapshot());
                string aceProject = null;
                Assert.True(peer.GetPhysicalProjectName(ref aceProject));
                Assert.Equal(prj.GetProjectID(), aceProject);
                var drawings = new List<string>();
                Assert.True(peer.GetAllAssemblies(drawings));
                Assert.Equal(new[] { @"C:\PROJ\SCH01.DWG", @"C:\PROJ\PNL01.DWG" }, drawings);
                Assert.Equal(new[] { "CR1", "PLC1", "TB1" }, peer.CurrentDesign.GetComponents().Select(c => c.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void AEMTSYNCFG_reports_success_to_the_addin()
        {
            Project prj = StartOnProject(linked: true);

            Assert.Contains("AEMTSYNCFG: Successful", Output(new Commands().SyncMTFG));
            // A timestamp other than MinValue shows the sync was recorded in the design.
            Assert.NotEqual(DateTime.MinValue, ActiveDesign.GetLastSynchronizedTime());
            // the synchronization log the project properties open
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "mech.log");
            // Exactly one log line, ending in the project ID and the result.
            Assert.EndsWith(" " + prj.GetProjectID() + ": Successful", Assert.Single(File.ReadAllLines(log)));
        }

        [Fact]
        public void Link_setup_refuses_a_link_file_of_another_project_and_unlinks()
        {
            Project first = StartOnProject(linked: true);
            string mtPath = "", key = "";
            first.GetProjectData(ref mtPath, ref key, false);
            // The second call replaces the active project, so the first one's link file now
            // belongs to another project.
            Project second = StartOnProject(linked: false);
            Collection<string> locked = new Collection<string>();
            // The project files must be locked before any link setup call.
            ClientApp.LockProjectFiles(ref locked);
            Assert.True(ClientApp.EnsureFilesLockedBeforeLinkSetup());

            // Linking to a file another project already owns is refused with this specific code.
            Assert.Equal(ClientApp.ErrorCode.FailToLinkMechatronicsProject_FileAlreadyLinked,
                         ClientApp.LinkMtProject(Path.GetFileName(mtPath), Path.GetDirectoryName(mtPath), second));
            // Relinking through the full file name, with the extension from
            // GetMtProjectFileExtension(true), succeeds. The opened project then matches the
            // second project's ID.
            Assert.Equal(ClientApp.ErrorCode.Succeed, ClientApp.RelinkMtProject(mtPath + ClientApp.GetMtProjectFileExtension(true), second));
            using (ACEApplication mtApp = ClientApp.GetMtProject(mtPath))
                Assert.True(ClientApp.IsMatchingMtApp(mtApp, second.GetProjectID()));
            Assert.Equal(ClientApp.ErrorCode.Succeed, ClientApp.UnlinkMtProject(Path.GetFileName(mtPath), Path.GetDirectoryName(mtPath), second));
            // After unlinking, the project reports no link data.
            Assert.False(second.GetProjectData(ref mtPath, ref key, false));
            ClientApp.UnlockProjectFiles(locked);
            Collection<string> relocked = new Collection<string>(); // released: it can be taken again
            ClientApp.LockProjectFiles(ref relocked);
            // After unlocking, locking again yields exactly the second project's ID.
            Assert.Equal(new[] { second.GetProjectID() }, relocked);
        }

        [Fact]
        public void AEMTSYNCFG_on_a_project_without_link_is_cancelled()
        {
            Project prj = StartOnProject(linked: false);

            Assert.Contains("AEMTSYNCFG: Cancel", Output(new Commands().SyncMTFG));
            Assert.Empty(ActiveDesign.GetComponents());
            // ReloadMT still fills the design even though SyncMTFG cancelled.
            new Commands().ReloadMT(); // refreshed, but there is no mechatronics project to store it for
            Assert.NotEmpty(ActiveDesign.GetComponents());
            // No .emx file is written in the project folder, so nothing was stored for a
            // mechatronics project.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(prj.GetProjectID()), "*.emx"));
        }
    }
}
