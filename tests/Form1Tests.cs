/*
 * Tests for Form1 that run it in a fresh temporary folder with controlled ProgramFiles variables,
 * click Start, and check the uninstall.bat it writes and the text it logs. The constructor makes
 * that folder the current one, and Dispose restores the folder and both variables before deleting
 * it. ClickStart drives the form while a timer closes the modal completion box. Uninstallers and
 * MsiexecLines build the expected batch lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MPMMCleanUp.Tests
{
    // One class, so the tests never run side by side: they change the process's
    // current folder and environment, and restore both afterwards.
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Read when the instance is created, before the constructor changes the current folder, so
        /// Dispose can put the originals back.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldProgramFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        private readonly string oldProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own random folder,
        /// which Dispose deletes with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Form1Tests()
        {
            Directory.CreateDirectory(folder);
            // The tests read uninstall.bat from this folder, so the form's output must land in the
            // current folder.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            // Setting a variable to null removes it, so a variable that was unset at the start is
            // unset again afterwards.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", oldProgramFilesX86);
            Environment.SetEnvironmentVariable("ProgramFiles", oldProgramFiles);
            Directory.Delete(folder, true);
        }

        // Shows Form1, clicks its Start button and returns its output box; a timer closes
        // every other open form, which is the modal "Process complete" message box.
        private static string ClickStart()
        {
            using (Form1 form = new Form1())
            using (Timer closer = new Timer { Interval = 200 })
            {
                closer.Tick += (sender, e) =>
                {
                    // ToList takes a copy first, because closing a form removes it from
                    // Application.OpenForms during the loop. The timer keeps ticking inside the
                    // message box's modal loop, which is what lets PerformClick return.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                        open.Close();
                };
                form.Show();
                closer.Start();
                ((Button)form.Controls["btnStart"]).PerformClick();
                // Read after PerformClick returns, which is after the message box has been closed.
                return form.Controls["txtRes"].Text;
            }
        }

        private static string[] Uninstallers(string root)
        {
            // Each edition becomes a quoted path; for example, root C:\t gives "C:\t\MPMM
            // Educational\Uninstall.exe" with the quotes included, in this edition order.
            return new[] { "MPMM Educational", "MPMM Standard", "MPMM Professional", "MPMM Enterprise" }
                .Select(edition => "\"" + Path.Combine(root, edition, "Uninstall.exe") + "\"").ToArray();
        }

        /// <summary>
        /// The first four lines expected in the batch file, in this order.
        /// </summary>
        private static readonly string[] MsiexecLines =
        {
            "msiexec.exe /qn /x {B678CB21-1BCA-4536-BD92-D6CE6438DC7E}",
            "msiexec.exe /qn /x {529CFCE1-6B1B-4871-83D4-D569A0B3DF04}",
            "msiexec.exe /qn /x {B0147B20-44CB-4aac-BB36-20D892DABB88}",
            "msiexec.exe /qn /x {a4d9049c-ecee-4dd5-8b71-84f76dcc2949}",
        };

        [Fact]
        public void MainShowsTheStartButtonAndTheOpeningText()
        {
            string button = null, output = null;
            using (Timer reader = new Timer { Interval = 200 })
            {
                reader.Tick += (sender, e) =>
                {
                    reader.Stop();
                    // Main blocks in the message loop until the window closes. The tick stops the
                    // timer so it runs once, reads both controls, then closes the window so Invoke
                    // can return.
                    Form window = Application.OpenForms[0];
                    button = window.Controls["btnStart"].Text;
                    output = window.Controls["txtRes"].Text;
                    window.Close();
                };
                reader.Start();
                typeof(Form1).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            Assert.Equal("&Start", button);
            Assert.Equal("This tool will uninstall MPMM.\r\n\r\nPlease press \"Start\" to continue.", output);
        }

        [Fact]
        public void StartWritesTheBatchFileForBothRootsAndLogsTheRun()
        {
            string x86 = Path.Combine(folder, "Program Files (x86)"), programFiles = Path.Combine(folder, "Program Files");
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", x86);
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            // A stale file already exists, so the exact line match shows that Start replaces the
            // file rather than appending to it.
            File.WriteAllText(Path.Combine(folder, "uninstall.bat"), "stale");

            string log = ClickStart();

            // Expected order is the msiexec lines, then the x86 uninstallers, then the
            // ProgramFiles uninstallers.
            Assert.Equal(MsiexecLines.Concat(Uninstallers(x86)).Concat(Uninstallers(programFiles)),
                File.ReadAllLines(Path.Combine(folder, "uninstall.bat")));
            string nl = Environment.NewLine;
            Assert.StartsWith("Starting clean up" + nl + nl + "Starting to uninstall MPMM..." + nl, log);
            Assert.EndsWith("*** Process complete ***" + nl, log);
        }

        [Fact]
        public void StartSkipsTheX86RootWhereItIsUnset()
        {
            string programFiles = Path.Combine(folder, "Program Files");
            // With the variable removed, only the msiexec lines and the ProgramFiles uninstallers
            // are expected.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);

            ClickStart();

            Assert.Equal(MsiexecLines.Concat(Uninstallers(programFiles)),
                File.ReadAllLines(Path.Combine(folder, "uninstall.bat")));
        }

        [Fact]
        public void StartLogsTheErrorWhereTheBatchFileCannotBeWritten()
        {
            // A folder named uninstall.bat makes writing the file fail, so Start takes its error
            // path but still logs the completion line.
            Directory.CreateDirectory(Path.Combine(folder, "uninstall.bat"));

            string log = ClickStart();

            Assert.StartsWith("An error occurred removeing MPMM" + Environment.NewLine + "Error ", log);
            Assert.EndsWith("*** Process complete ***" + Environment.NewLine, log);
        }
    }
}
