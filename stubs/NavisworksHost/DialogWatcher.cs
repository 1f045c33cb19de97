// Part of the host example (stand-in for the host program): closes the dialogs that a plug-in opens
// once they have been shown for a while, so that a run under Xvfb, or a test, never waits on a
// person. It reports what each dialog showed, then answers No where it is asked, else Cancel or OK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NavisworksHost
{
    public sealed class DialogWatcher : IDisposable
    {
        private readonly TimeSpan closeAfter;
        private readonly Action<string> onShown;
        private readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
        private readonly List<string> shown = new List<string>();
        private readonly Thread thread;
        private volatile bool stopping;

        /// <param name="closeAfter">How long a dialog stays open before it is closed.</param>
        /// <param name="onShown">Called with "caption: text" on the dialog's own thread, while it is still open.</param>
        public DialogWatcher(TimeSpan closeAfter, Action<string> onShown = null)
        {
            this.closeAfter = closeAfter;
            this.onShown = onShown;
            thread = new Thread(Watch) { IsBackground = true };
            thread.Start();
        }

        /// <summary>What every closed dialog showed, as "caption: text", in order.</summary>
        public IList<string> Shown
        {
            get { lock (shown) { return shown.ToList(); } }
        }

        public void Dispose()
        {
            stopping = true;
            thread.Join();
        }

        private void Watch()
        {
            while (!stopping)
            {
                Thread.Sleep(50);
                Form[] open;
                try
                {
                    open = Application.OpenForms.Cast<Form>().Where(form => form.Visible && form.IsHandleCreated).ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (Form form in open)
                {
                    if (!seen.ContainsKey(form))
                    {
                        seen[form] = DateTime.UtcNow;
                    }
                    else if (DateTime.UtcNow - seen[form] >= closeAfter && seen[form] != DateTime.MaxValue)
                    {
                        seen[form] = DateTime.MaxValue;
                        try
                        {
                            form.BeginInvoke((Action)(() => Close(form)));
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }
        }

        private void Close(Form form)
        {
            string description = form.Text + ": " + Describe(form);
            lock (shown)
            {
                shown.Add(description);
            }
            onShown?.Invoke(description);
            DialogResult[] answers = form.Controls.OfType<Button>().Select(button => button.DialogResult).ToArray();
            form.DialogResult = new[] { DialogResult.No, DialogResult.Cancel, DialogResult.OK }.FirstOrDefault(answers.Contains);
            if (form.DialogResult == DialogResult.None)
            {
                form.DialogResult = DialogResult.Cancel;
            }
            form.Close();
        }

        /// <summary>The dialog's text: a message box's message, or the labels of any other form.</summary>
        private static string Describe(Form form)
        {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            IEnumerable<string> texts = form.Controls.OfType<Label>().Select(label => label.Text);
            if (message != null)
            {
                texts = new[] { (string)message.GetValue(form) }.Concat(texts);
            }
            return string.Join(" ", texts).Replace("\n", " ");
        }
    }
}
