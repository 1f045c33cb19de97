/*
 * Runs a Navisworks export and builds files with a text header. RunExport starts a progress bar,
 * checks the license, launches a converter executable found relative to this assembly, and turns
 * its standard output into progress updates until the output ends or the user cancels.
 * WriteExportFile writes a random 28-character text header followed by the raw bytes of a source
 * file, and reports success as a bool. The static helpers are thin wrappers over .NET, Windows
 * Forms and Navisworks API calls that take and return object and cast inside; both main methods do
 * their work through them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;


namespace NavisworksTools
{
    internal class ExportPlugin
    {
        /// <summary>
        /// Set to true only in RunExport, when the user cancels the progress bar; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool canceled;
        private double progressScale = 1d;
        private object tag;
        /// <summary>
        /// Created once when the class is first used and shared by every WriteExportFile call for
        /// picking header characters.
        /// </summary>
        private static Random random = new Random();

        public void NotifyPath(string ExportPath)
        {
        }

        /// <summary>
        /// Builds targetPath as a header of 28 random characters followed by the full contents of
        /// sourcePath. Returns true on success and false on any exception.
        /// </summary>
        private bool WriteExportFile(string sourcePath, string targetPath)
        {
            try
            {
                // The whole source file is read into memory before the target is touched, so a
                // missing or unreadable source fails before anything is written.
                byte[] fileData = (byte[])ReadFileBytes(sourcePath);

                // Enumerable.Repeat yields 28 copies of the character set from resource 1380, and
                // Select picks one random character from each copy. For a set of length 10, each
                // pick is charset[random.Next(10)], an index from 0 to 9. An empty set makes
                // charset[0] throw, which ends in a return of false.
                string key = new string(Enumerable.Repeat((string)GetLocalizedText(1380), 28)
                    .Select(charset => charset[random.Next(charset.Length)])
                    .ToArray());

                EncodeText(GetAsciiEncoding(), key);
                // WriteAllText creates or overwrites the target, so the header always starts the
                // file and no older content survives.
                WriteTextFile(targetPath, key);

                // Append mode opens the same file at the end of the header that was just written.
                // FileShare.None keeps other handles out while the data is added.
                using (FileStream stream = new FileStream(targetPath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (BinaryWriter binWriter = new BinaryWriter(stream))
                {
                    // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length
                    // prefix, so the source data follows the header directly with no separator.
                    WriteBytes(binWriter, fileData);
                }
                return true;
            }
            catch
            {
                // Failures in reading, key building or writing all collapse into false, so the
                // caller gets no detail about which step failed.
                return false;
            }
        }

        /// <summary>
        /// Runs the external converter on documentPath with output to exportPath, after a license check.
        /// The converter's "percent" lines drive the Navisworks progress bar, which is ended on
        /// every way out. Any exception is shown in a message box.
        /// </summary>
        private void RunExport(string documentPath, string exportPath)
        {
            try
            {
                // Progress begins before the license check so that the license-failure, cancel,
                // normal and exception paths can all end it with FinishProgress.
                Autodesk.Navisworks.Api.Progress progress = (Autodesk.Navisworks.Api.Progress)BeginProgress(GetLocalizedText(1508), GetLocalizedText(1532));

                // IsLicenseValid decides this gate, not CheckProductLicense.
                if (!IsLicenseValid(GetLicense()))
                {
                    FinishProgress();
                    ShowMessage(GetLocalizedText(268), GetLocalizedText(384));
                    return;
                }

                string argumentPrefix = (string)GetLocalizedText(1614);

                using Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The executable path comes from the folder that holds this assembly, then that
                // folder's parent, with resource 1690 appended by plain string concatenation, so
                // no path separator is added.
                SetStartFileName(startInfo, ConcatObjects(GetParentDirectory(GetParentFolder(GetAssemblyLocation(GetCurrentAssembly()))), GetLocalizedText(1690)));

                // The nine parts are joined with string.Concat and no separator, so any spaces or
                // quoting must already be inside the resource strings and the two paths. Boolean
                // parts become "False" and "True".
                string[] arguments = new string[9];
                arguments[0] = argumentPrefix;
                arguments[1] = (string)GetLocalizedText(1738);
                arguments[2] = documentPath;
                arguments[3] = (string)GetLocalizedText(1746);
                arguments[4] = exportPath;
                arguments[5] = (string)GetLocalizedText(1756);
                arguments[6] = false.ToString();
                arguments[7] = (string)GetLocalizedText(1764);
                arguments[8] = true.ToString();

                SetStartArguments(startInfo, JoinArguments(arguments));
                // Redirecting standard output requires UseShellExecute to be false. CreateNoWindow
                // keeps a console from appearing.
                SetUseShellExecute(startInfo, false);
                SetRedirectOutput(startInfo, true);
                SetCreateNoWindow(startInfo, true);
                SetProcessStartInfo(process, startInfo);

                StartProcessInstance(process);
                using StreamReader output = (StreamReader)GetStandardOutput(process);

                // ReadLine blocks until the converter writes a line. The loop therefore ends only
                // when the converter closes its output, and a cancel is noticed only after the
                // next line arrives.
                while (!IsEndOfStream(output))
                {
                    string line = (string)ReadLineFromReader(output);

                    // Only lines that contain the marker text from resource 1770 carry a
                    // percentage.
                    if (StringContains(line, GetLocalizedText(1770)))
                    {
                        int colonIndex = FindCharIndex(line, ':');
                        int percentIndex = FindCharIndex(line, '%');

                        // The value is taken from two characters after the colon up to the '%'.
                        // For "x: 45%", the colon is at 1 and the '%' at 5, so the start is 3 and
                        // the length is 5 - 1 - 2 = 2, giving "45". If that range falls outside
                        // the line, Substring throws and the catch below reports it.
                        object percentText = GetSubstring(line, colonIndex + 2, percentIndex - colonIndex - 2);
                        int percentage = 0;
                        // A percentage that does not parse leaves percentage at 0, so progress drops
                        // to zero instead of throwing.
                        int.TryParse((string)percentText, out percentage);

                        // The percentage becomes a fraction for the Navisworks API, so 45 becomes
                        // 0.45.
                        UpdateProgress(progress, percentage / 100.0);
                    }

                    // After a cancel, the converter is stopped, the progress bar is closed and
                    // canceled is set before the message box appears.
                    if (IsProgressCanceled(progress))
                    {
                        // HasExited is checked first because Kill throws on a process that has
                        // already exited.
                        if (!process.HasExited) process.Kill();
                        FinishProgress();
                        canceled = true;
                        ShowMessage(GetLocalizedText(1792), GetLocalizedText(1828));
                        return;
                    }
                }
                FinishProgress();
            }
            catch (Exception e)
            {
                // The exception message is shown before the progress bar is ended.
                ShowMessageBox(e.Message);
                FinishProgress();
            }
        }

        public ExportPlugin()
        {
        }

        /// <summary>
        /// Most helpers from here on take and return object and cast inside, so passing a wrong
        /// type compiles and fails only at runtime with InvalidCastException.
        /// </summary>
        internal static object GetLicense()
        {
            return VWChecker.VWLicense.License();
        }

        internal static bool CheckProductLicense(object license)
        {
            return ((VWChecker.VWLicense)license).checkProductLicense();
        }

        /// <summary>
        /// Returns the resource as object, and callers cast it to string where they need one.
        /// </summary>
        internal static object GetLocalizedText(int id)
        {
            return ResourceStrings.StringResources.GetString(id);
        }

        internal static DialogResult ShowMessage(object text, object caption)
        {
            return MessageBox.Show((string)text, (string)caption);
        }

        internal static void SetDialogFilter(object dialog, object filter)
        {
            ((FileDialog)dialog).Filter = (string)filter;
        }

        internal static void SetDialogFilterIndex(object dialog, int index)
        {
            ((FileDialog)dialog).FilterIndex = index;
        }

        internal static void SetRestoreDirectory(object dialog, bool restore)
        {
            ((FileDialog)dialog).RestoreDirectory = restore;
        }

        internal static object GetActiveDocument()
        {
            return Autodesk.Navisworks.Api.Application.ActiveDocument;
        }

        internal static object GetDocumentFileName(object document)
        {
            return ((Autodesk.Navisworks.Api.Document)document).FileName;
        }

        internal static object GetFileNameOnly(object path)
        {
            return Path.GetFileName((string)path);
        }

        internal static object GetBaseFileName(object path)
        {
            return Path.GetFileNameWithoutExtension((string)path);
        }

        internal static void SetDialogFileName(object dialog, object fileName)
        {
            ((FileDialog)dialog).FileName = (string)fileName;
        }

        internal static DialogResult ShowDialogBox(object dialog)
        {
            return ((CommonDialog)dialog).ShowDialog();
        }

        internal static object GetDialogFileName(object dialog)
        {
            return ((FileDialog)dialog).FileName;
        }

        internal static object GetApplicationPlugins()
        {
            return Autodesk.Navisworks.Api.Application.Plugins;
        }

        internal static object FindPluginByName(object plugins, object name)
        {
            return ((Autodesk.Navisworks.Api.ApplicationParts.ApplicationPlugins)plugins).FindPlugin((string)name);
        }

        internal static object GetLoadedPlugin(object record)
        {
            return ((Autodesk.Navisworks.Api.Plugins.PluginRecord)record).LoadedPlugin;
        }

        internal static object GetTempFolder()
        {
            return Path.GetTempPath();
        }

        internal static object CombinePaths(object first, object second)
        {
            return Path.Combine((string)first, (string)second);
        }

        internal static int ExecuteAddIn(object plugin, object parameters)
        {
            return ((Autodesk.Navisworks.Api.Plugins.AddInPlugin)plugin).Execute((string[])parameters);
        }

        internal static bool DirectoryExists(object path)
        {
            return Directory.Exists((string)path);
        }

        internal static void DeleteDirectory(object path, bool recursive)
        {
            // With recursive set to true, the directory and everything in it are removed.
            // DeleteEmptyDirectory below throws instead if the directory is not empty.
            Directory.Delete((string)path, recursive);
        }

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static DialogResult ShowMessageBox(object text)
        {
            return MessageBox.Show((string)text);
        }

        internal static bool FileExists(object path)
        {
            return File.Exists((string)path);
        }

        internal static void DeleteFile(object path)
        {
            File.Delete((string)path);
        }

        internal static void DeleteEmptyDirectory(object path)
        {
            Directory.Delete((string)path);
        }

        internal static void FinishProgress()
        {
            Autodesk.Navisworks.Api.Application.EndProgress();
        }

        internal static DialogResult ShowMessageWithOptions(object text, object caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show((string)text, (string)caption, buttons, icon);
        }

        internal static object StartProcess(object fileName)
        {
            // Process.Start(string) uses the shell, so fileName can be a document as well as an
            // executable.
            return Process.Start((string)fileName);
        }

        internal static object ReadFileBytes(object path)
        {
            // Loads the entire file into a single array, so memory use grows with the file size.
            return File.ReadAllBytes((string)path);
        }

        internal static object GetAsciiEncoding()
        {
            return Encoding.ASCII;
        }

        internal static object EncodeText(object encoding, object text)
        {
            return ((Encoding)encoding).GetBytes((string)text);
        }

        internal static void WriteTextFile(object path, object text)
        {
            File.WriteAllText((string)path, (string)text);
        }

        internal static void WriteBytes(object writer, object data)
        {
            ((BinaryWriter)writer).Write((byte[])data);
        }

        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        internal static object BeginProgress(object title, object message)
        {
            return Autodesk.Navisworks.Api.Application.BeginProgress((string)title, (string)message);
        }

        internal static bool IsLicenseValid(object license)
        {
            // Returns whatever the license object's clo method returns. RunExport treats false as
            // an invalid license.
            return ((VWChecker.VWLicense)license).clo();
        }

        internal static object GetCurrentAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        internal static object GetAssemblyLocation(object assembly)
        {
            return ((System.Reflection.Assembly)assembly).Location;
        }

        internal static object GetParentFolder(object path)
        {
            // Returns the folder part of a path string, for example the folder that holds the
            // assembly file.
            return Path.GetDirectoryName((string)path);
        }

        internal static object GetParentDirectory(object path)
        {
            // Returns a DirectoryInfo, not a string, and returns null for a root folder.
            // ConcatObjects turns it into text through ToString.
            return Directory.GetParent((string)path);
        }

        internal static object ConcatObjects(object first, object second)
        {
            // string.Concat(object, object) treats null as an empty string, so a null first
            // argument yields just the second.
            return string.Concat(first, second);
        }

        internal static void SetStartFileName(object startInfo, object fileName)
        {
            ((ProcessStartInfo)startInfo).FileName = (string)fileName;
        }

        internal static object JoinArguments(object parts)
        {
            // Concatenates the array with nothing between the elements.
            return string.Concat((string[])parts);
        }

        internal static void SetStartArguments(object startInfo, object arguments)
        {
            ((ProcessStartInfo)startInfo).Arguments = (string)arguments;
        }

        internal static void SetUseShellExecute(object startInfo, bool value)
        {
            ((ProcessStartInfo)startInfo).UseShellExecute = value;
        }

        internal static void SetRedirectOutput(object startInfo, bool value)
        {
            ((ProcessStartInfo)startInfo).RedirectStandardOutput = value;
        }

        internal static void SetCreateNoWindow(object startInfo, bool value)
        {
            ((ProcessStartInfo)startInfo).CreateNoWindow = value;
        }

        internal static void SetProcessStartInfo(object process, object startInfo)
        {
            ((Process)process).StartInfo = (ProcessStartInfo)startInfo;
        }

        internal static bool StartProcessInstance(object process)
        {
            return ((Process)process).Start();
        }

        internal static object GetStandardOutput(object process)
        {
            return ((Process)process).StandardOutput;
        }

        internal static object ReadLineFromReader(object reader)
        {
            return ((TextReader)reader).ReadLine();
        }

        internal static bool StringContains(object text, object value)
        {
            return ((string)text).Contains((string)value);
        }

        internal static int FindCharIndex(object text, char value)
        {
            // Returns -1 when the character is absent, and RunExport uses the result directly in
            // its substring arithmetic.
            return ((string)text).IndexOf(value);
        }

        internal static object GetSubstring(object text, int start, int length)
        {
            // Throws ArgumentOutOfRangeException when start or length falls outside the string.
            return ((string)text).Substring(start, length);
        }

        internal static bool UpdateProgress(object progress, double fraction)
        {
            // Expects a fraction from 0 to 1 rather than a percentage.
            return ((Autodesk.Navisworks.Api.Progress)progress).Update(fraction);
        }

        internal static bool IsProgressCanceled(object progress)
        {
            return ((Autodesk.Navisworks.Api.Progress)progress).IsCanceled;
        }

        internal static bool IsEndOfStream(object reader)
        {
            // EndOfStream can block until the process writes more output or closes the stream.
            return ((StreamReader)reader).EndOfStream;
        }
    }
}
