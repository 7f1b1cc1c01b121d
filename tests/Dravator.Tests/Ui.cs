using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dravator.Tests
{
    /// Drives a program's Form1 on the test thread as a user would: the form shown, its handlers
    /// reached by reflection, message boxes read and closed.
    internal static class Ui
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public static readonly List<string> Messages = new List<string>();
        /// Exceptions that reached the message loop; a test fails on any.
        public static readonly List<Exception> Errors = new List<Exception>();
        [ThreadStatic] static System.Windows.Forms.Timer closer;

        static Ui()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TestData).TypeHandle); // the current directory
            // The programs name their folders as BaseDirectory + "model", as a program's own
            // domain gives it with a closing separator; the test host's domain lacks it.
            string appBase = AppDomain.CurrentDomain.BaseDirectory;
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", Private).GetValue(AppDomain.CurrentDomain);
            if (!appBase.EndsWith("/")) setup.ApplicationBase = appBase + "/";
            Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception); };
        }

        /// Reads and closes every message box shown on this thread from now on.
        public static void WatchMessageBoxes()
        {
            lock (Messages) Messages.Clear();
            lock (Errors) Errors.Clear();
            if (closer != null) return;
            closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    lock (Messages) Messages.Add((string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
                    box.Close();
                }
            };
            closer.Start();
        }

        /// The program's model folder (beside the test assembly) holding just these files.
        public static void Models(params (string file, string text)[] models)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (var model in models) File.WriteAllText(Path.Combine(folder, model.file), model.text);
        }

        public const string Classification = "type=Classification\nproject=Inspect\ntask=OkNg\nversion=1\ncategory=OK,80,200,80,0.3\ncategory=NG,220,60,80,0.3\n";

        /// A fresh folder of images, each filled with one colour.
        public static string Camera(params System.Drawing.Color[] colours)
        {
            string folder = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < colours.Length; i++)
                using (var image = TestData.Image(64, 48, colours[i])) image.Save(Path.Combine(folder, i + ".png"));
            return folder;
        }

        public static T Get<T>(object target, string field) { return (T)target.GetType().GetField(field, Private).GetValue(target); }

        public static void Set(object target, string field, object value) { target.GetType().GetField(field, Private).SetValue(target, value); }

        public static object Call(object target, string method, params object[] args)
        {
            try { return target.GetType().GetMethod(method, Private).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static void Click(Form form, string button) { Call(form, button + "_Click", form, EventArgs.Empty); }

        /// Runs the message loop until the condition holds; false after the timeout.
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                if (condition()) return true;
                Thread.Sleep(5);
            }
            Application.DoEvents();
            return condition();
        }

        public static bool Said(string text, int milliseconds = 5000)
        {
            return WaitFor(() => { lock (Messages) return Messages.Any(m => m.Contains(text)); }, milliseconds);
        }

        /// Whether another thread holds the lock for writing, as a frame being processed does.
        public static bool Held(ReaderWriterLockSlim rwLock)
        {
            if (!rwLock.TryEnterReadLock(0)) return true;
            rwLock.ExitReadLock();
            return false;
        }

        public static List<string> Lines(ListView list) { return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToList(); }
    }
}
