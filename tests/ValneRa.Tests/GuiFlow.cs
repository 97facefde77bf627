using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TeldaLin.Assist.Client;
using TeldaLin.Assist.Client.GUI;
using TeldaLin.Assist.Client.Utilities;

namespace ValneRa.Tests
{
    // Runs MainForm on an STA thread as ValneRa.Main does in Configure mode, over a product laid out by the
    // installer stand-in. Under `dotnet test` Application.StartupPath, where the loader looks, is the test
    // host's folder, so the plug-in is placed there for the run.
    static class GuiFlow
    {
        public static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(MainForm).Assembly
            .GetType("TeldaLin.Assist.Client.Properties.Settings").GetProperty("Default").GetValue(null);

        // Mono's WindowsFormsSynchronizationContext posts to a control of the first UI thread, so every
        // form runs on one UI thread, as in the program.
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GuiFlow()
        {
            var thread = new Thread(() => { foreach (Action act in work.GetConsumingEnumerable()) act(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        // Runs a piece that shows windows on the UI thread, and waits for it.
        public static void OnUiThread(Action act)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { act(); }
                catch (Exception x) { error = x; }
                done.Set();
            });
            done.Wait();
            if (error != null)
                throw new Exception("UI thread work failed", error);
        }

        // Each step polls the form and returns true once it has acted; the form must then close.
        public static void Run(params Func<MainForm, bool>[] steps)
        {
            ProductLayout product = null;
            string plugin = Path.Combine(Application.StartupPath, "Addon.Administration.dll");
            Exception error = null;
            int step = 0;
            bool closed = false;
            var done = new ManualResetEventSlim();
            try
            {
                product = new ProductLayout("");
                // Loaded from beside ValneRa.exe first, so the loader's copy resolves to it and finds the native stand-in there.
                File.Copy(ProductLayout.Plugin.Location, plugin, true);
                work.Add(() =>
                {
                    try
                    {
                        GlobalState state = GlobalState.Instance;
                        state.Results.Issues.Clear();
                        state.ProductTitle = (string)Settings["BrandApplication"];
                        state.LoadingMode = LoadingModes.Configure;
                        state.PreferredCulture = (CultureInfo)Settings["DefaultCulture"];
                        Thread.CurrentThread.CurrentUICulture = state.PreferredCulture;
                        Application.EnableVisualStyles();
                        var form = new MainForm();
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        DateTime end = DateTime.Now.AddSeconds(60);
                        timer.Tick += (s, e) =>
                        {
                            try
                            {
                                if (step < steps.Length && steps[step](form))
                                    step++;
                                else if (DateTime.Now > end)
                                    throw new TimeoutException("GUI flow stuck at step " + step);
                            }
                            catch (Exception x)
                            {
                                error = x;
                                timer.Stop();
                                Application.ExitThread();
                            }
                        };
                        form.FormClosed += (s, e) => { closed = true; timer.Stop(); };
                        timer.Start();
                        Application.Run(form);
                    }
                    catch (Exception x)
                    {
                        error = error ?? x;
                    }
                    done.Set();
                });
                if (!done.Wait(90000))
                    throw new TimeoutException("GUI thread did not end");
                if (error != null)
                    throw new Exception("GUI flow failed", error);
                if (!closed || step < steps.Length)
                    throw new Exception("The form ended before step " + step + " was done");
            }
            finally
            {
                File.Delete(plugin);
                if (product != null)
                    product.Dispose();
            }
        }

        public static T Page<T>(MainForm form) where T : Control
        {
            return form.Controls.OfType<T>().FirstOrDefault(c => c.Visible);
        }

        public static T Find<T>(Control page, string name) where T : Control
        {
            return (T)page.Controls.Find(name, true).Single();
        }

        public static void ClickLink(Control page, string name)
        {
            var link = Find<LinkLabel>(page, name);
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        // Once a page of type T shows, act on it; a step that returns false is polled again.
        public static Func<MainForm, bool> When<T>(Func<T, bool> act) where T : Control
        {
            return form =>
            {
                var page = Page<T>(form);
                return page != null && act(page);
            };
        }

        public static Func<MainForm, bool> On<T>(Action<T> act) where T : Control
        {
            return When<T>(page => { act(page); return true; });
        }
    }
}
