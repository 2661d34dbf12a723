using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The demo program as a user starts it, with the simulated reader's settings in a file of the test's own.
    /// The form runs on its own UI thread for the whole run; tests press its buttons and read its text boxes.
    /// </summary>
    public sealed class DemoFixture : IDisposable
    {
        public readonly string SettingsFile = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N") + ".settings");
        public Form Form;
        private readonly Thread ui;

        public DemoFixture()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reader.settings"), SettingsFile);
            Environment.SetEnvironmentVariable("MINISMARTII_READER_SETTINGS", SettingsFile);
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Form = new MiniSmartII_Simple_Demo.MiniSmartII_Simple_Demo();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(60000));
            WaitFor("Callback:Connected");
        }

        public T Control<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public string Output { get { return (string)Form.Invoke((Func<string>)(() => Control<TextBox>("tbOutput").Text)); } }

        public string Log { get { return (string)Form.Invoke((Func<string>)(() => Control<TextBox>("logOutput").Text)); } }

        /// <summary>Runs an action on the UI thread, as a user's click would, and returns the output it added.</summary>
        public string OnUi(Action action)
        {
            int before = Output.Length;
            Form.Invoke(action);
            return Output.Substring(before);
        }

        public string Click(string button)
        {
            return OnUi(() => Control<Button>(button).PerformClick());
        }

        /// <summary>Waits until the output after position from holds text; returns the output from there.</summary>
        public string WaitFor(string text, int from = 0, int timeoutMs = 20000)
        {
            for (int waited = 0; ; waited += 50)
            {
                string output = Output.Substring(Math.Min(from, Output.Length));
                if (output.Contains(text) || waited > timeoutMs)
                    return output;
                Thread.Sleep(50);
            }
        }

        /// <summary>Sets key=value in the reader's settings file.</summary>
        public void Setting(string key, string value)
        {
            File.WriteAllLines(SettingsFile, File.ReadAllLines(SettingsFile).Where(l => !l.StartsWith(key + "=")).Concat(new[] { key + "=" + value }));
        }

        public void Dispose()
        {
            Form.Invoke((Action)Form.Close);
            ui.Join(10000);
            File.Delete(SettingsFile);
        }
    }

    [CollectionDefinition("Demo")]
    public class DemoCollection : ICollectionFixture<DemoFixture> { }
}
