/*
 * Runs a helper program found beside the add-in's parent folder and passes it an archive path and
 * a temporary folder. It mirrors the percentages the helper prints on standard output in a
 * Navisworks progress bar. A licence check must pass before the helper starts; otherwise the
 * progress bar is closed and a message is shown. Cancelling from the progress bar kills the helper
 * and sets the canceled flag. A separate method copies a file behind a header of 28 characters
 * picked at random from a resource string.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Application = Autodesk.Navisworks.Api.Application;

namespace NavisworksExport
{
    internal class ReportExporter
    {
        /// <summary>
        /// Set only when the user cancels in RunExport, and nothing here resets it.
        /// </summary>
        bool canceled;
        double scale;
        object state;
        /// <summary>
        /// One generator is shared by every instance.
        /// </summary>
        static Random random = new Random();

        private static string LookupString(int index)
        {
            return (string)ResourceStrings.StringResources.DBKNqdxcu(index);
        }

        /// <summary>
        /// Returns false instead of throwing when reading or writing fails, and a partly written
        /// destination can then remain.
        /// </summary>
        private bool WriteWithHeader(string sourcePath, string destinationArchiveFileName)
        {
            byte[] content = null;
            try
            {
                content = File.ReadAllBytes(sourcePath);
                // Each of the 28 characters is drawn independently from the same resource string,
                // so repeats are possible and the header is always 28 characters long.
                string header = new string(Enumerable.Repeat(LookupString(1380), 28).Select(s => s[Convert
       .ToInt32(random.Next(s.Length))]).ToArray());
                // WriteAllText creates or truncates the destination, so the Append stream below
                // adds the content right after the header.
                File.WriteAllText(destinationArchiveFileName, header);
                using (FileStream stream = new FileStream(destinationArchiveFileName,FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(content);
                    }
                }
                return true;
            }
            catch { }
            return false;
        }

        public void PrepareOutput(string text)
        {
        }

        private void RunExport(string archiveFileName, string tempFolder)
        {
            try
            {
                Progress progress = Application.BeginProgress(LookupString(1508), LookupString(1532));
                string licenseArgument;
                if (VWChecker.VWLicense.License().clo())
                {
                    licenseArgument = LookupString(1614);
                }
                else
                {
                    // The progress bar is already open here, so this path must end it before
                    // returning.
                    Application.EndProgress();
                    MessageBox.Show(LookupString(268), LookupString(384));
                    return;
                }

                using System.Diagnostics.Process process = new Process();
                // The helper path is the add-in folder's parent with a resource suffix appended,
                // and output is redirected so the loop below can read progress lines.
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + LookupString(1690),
                    Arguments = licenseArgument + LookupString(1738) + archiveFileName + LookupString(1746) + tempFolder + LookupString(1756) + false.ToString() + LookupString(1764) + true.ToString(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                process.Start();
                using StreamReader output = process.StandardOutput;

                // ReadLine blocks until the helper writes, so a cancel is only noticed after each
                // line arrives.
                while (!output.EndOfStream)
                {
                    string progStr = output.ReadLine();

                    if (progStr.Contains(LookupString(1770)))         // check it's a progress message
                    {
                        int i = progStr.IndexOf(':');                // get the start/end of the progress substring
                        int j = progStr.IndexOf('%');
                        // For a line "x: 42%", i = 1 and j = 5, so Substring(3, 2) gives "42"; a
                        // line without ':' or '%' makes Substring throw.
                        string percentText = progStr.Substring(i + 2, j - i - 2);                // extract the substring
                        int iPercentage = 0;
                        // A failed parse leaves 0, so the bar falls back to empty instead of
                        // throwing.
                        int.TryParse(percentText, out iPercentage);          // convert to an int
                        // Update takes a fraction, so 42 becomes 0.42.
                        progress.Update(iPercentage / 100.0);      // update the progress bar
                    }

                    if (progress.IsCanceled)
                    {
                        // The helper may have exited on its own between the read and this check.
                        if (!process.HasExited) process.Kill();
                        Application.EndProgress();
                        canceled = true;
                        MessageBox.Show(LookupString(1792), LookupString(1828));
                        return;
                    }
                }
                // Reached once the helper closes its output.
                Application.EndProgress();
            }
            catch (System.Exception e)
            {
                // A failure, such as a missing helper tool or a status line it cannot read, is
                // shown and ends the progress bar.
                MessageBox.Show(e.Message);
                Application.EndProgress();
            }

        }

        public ReportExporter()
        {
            // Nothing in this class changes scale after it is set to 1.
            scale = 1;
        }
    }
}
