/*
 * Shared test plumbing. The assembly attribute runs test classes one at a time, because they share
 * the registry, the service and static state. TestEnvironment prepares the registry once and
 * reaches private members by reflection. DialogAnswer answers windows that open while a step
 * waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary;
using MobileSchedulerConfigurator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileSchedulerConfigurator.Tests
{
    /// <summary>
    /// Prepares the test run's own registry (MONO_REGISTRY_PATH) once, as the installer and the
    /// management console leave it, then runs the program's start-up registry step.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// Password is the value the login and password-change tests expect to find stored. The
        /// installer receives all three constants.
        /// </summary>
        public const string Password = "secret";
        public const string SqlLogin = "sa";
        public const string SqlPassword = "Sql-Pass1";
        /// <summary>
        /// Static, so the installer runs once per test process. No locking is needed while
        /// parallelization is disabled.
        /// </summary>
        private static bool _installed;

        public static void Install()
        {
            if (!_installed)
            {
                // Loads Installer.exe from beside the test assembly and calls its entry point with
                // the SQL login and SQL password given twice, then Password. A result of 0 is
                // asserted before the flag is set.
                int result = (int)System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location), "Installer.exe")).EntryPoint.Invoke(null,
                    new object[] { new[] { SqlLogin, SqlPassword, SqlLogin, SqlPassword, Password } });
                Assert.Equal(0, result);
                _installed = true;
            }
            Assert.True(Integration.Init(DatabaseList.initPRGKOD.KonfiguratorIntegracji));
        }

        /// <summary>
        /// Looks the method up on the object's runtime type, public or not. An unknown name yields
        /// null and fails at Invoke, and an overloaded name throws AmbiguousMatchException. Event
        /// handlers here get a null sender and EventArgs.Empty.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .Invoke(target, args);
        }

        public static T Field<T>(object target, string field)
        {
            // Only non-public instance fields are searched. GetField on the runtime type does not
            // find private fields declared in a base class.
            return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
        }
    }

    /// <summary>
    /// Answers the dialogs a step opens: each open MessageWindow gets the button of the given
    /// result pressed (or is closed, for null), and its text is kept in Seen.
    /// </summary>
    internal sealed class DialogAnswer : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks only while its thread pumps messages. It therefore fires
        /// inside a modal window's loop or Until's DoEvents, every 50 ms.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        public readonly List<string> Seen = new List<string>();

        public DialogAnswer(DialogResult? press, Func<Form, bool> other = null)
        {
            _timer.Tick += (sender, e) =>
            {
                // Iterates a copy, because closing a window changes Application.OpenForms during
                // the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is MessageWindow && form.Visible)
                    {
                        // The window's label texts are joined by newlines into one entry.
                        Seen.Add(string.Join("\n", form.Controls.OfType<Label>().Select(l => l.Text)));
                        // Only buttons inside FlowLayoutPanels are searched. With no press value,
                        // nothing matches.
                        Button button = form.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>())
                            .FirstOrDefault(b => press.HasValue && b.DialogResult == press.Value);
                        // Closing without a button is expected to give Cancel, as the message
                        // window theory asserts.
                        if (button != null) { button.PerformClick(); } else { form.Close(); }
                    }
                    else if (other != null && form.Visible && other(form))
                    {
                        Seen.Add(form.Text);
                    }
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            // Stopping the timer keeps windows opened after this scope from being answered.
            _timer.Stop();
            _timer.Dispose();
        }

        /// <summary>Pumps messages until the condition holds or 20 s pass.</summary>
        public static void Until(Func<bool> condition)
        {
            // Polls every 20 ms for up to 20 s. The final assert turns a timeout into a test
            // failure.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }
    }
}
