/*
 * Tests load their own assembly as a plug-in through Plugin, calling Init and then Insert into a
 * Panel, and check that each host call reaches the matching method of the loaded form, or is
 * skipped when the form lacks that method. RecordingForm logs each call so the order can be
 * asserted. The LV test instead reads the message files that MSMQHelper keeps in a temp folder
 * named by the plug-in's ClassName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonHMI.Framework.Plugin;
using dalveLix.CommonLibs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A plug-in whose class name has no namespace.
/// </summary>
public class NoNamespaceForm : Form
{
}

namespace Tests
{
    /// <summary>
    /// The plug-in the tests load: records each call the host makes.
    /// </summary>
    public class RecordingForm : Form
    {
        /// <summary>
        /// Each call is logged in the order it arrives, so the tests can compare the whole sequence
        /// at once.
        /// </summary>
        public List<string> Calls = new List<string>();

        public void Active() { this.Calls.Add("Active"); }

        public void DisActive() { this.Calls.Add("DisActive"); }

        public void SetName(string MenuName) { this.Calls.Add("SetName " + MenuName); }

        /// <summary>
        /// Always returns the one item "alarm", whatever the form's state.
        /// </summary>
        public List<string> CurrentAlarmText() { return new List<string> { "alarm" }; }

        public void Setlanguage() { this.Calls.Add("Setlanguage"); }

        public void Form_Load() { this.Calls.Add("Form_Load"); }
    }

    /// <summary>
    /// A plug-in with SetName alone.
    /// </summary>
    public class NamedForm : Form
    {
        /// <summary>
        /// Set only through SetName, so a null value means the host never named this form.
        /// </summary>
        public string MenuName;

        public void SetName(string MenuName) { this.MenuName = MenuName; }
    }

    public class PluginTests
    {
        /// <summary>
        /// The test assembly file is also the plug-in file, so the forms declared here are found by
        /// their class names.
        /// </summary>
        private static readonly string assemblyPath = typeof(PluginTests).Assembly.Location;

        /// <summary>
        /// Init comes before Insert, the same order HostForm uses.
        /// </summary>
        private static Plugin Load(string className, Panel panel)
        {
            Plugin plugin = new Plugin { PluginType = "NET", FilePath = assemblyPath, ClassName = className };
            plugin.Init();
            plugin.Insert(panel);
            return plugin;
        }

        [Fact]
        public void NetInitAndInsertEmbedTheForm()
        {
            Panel panel = new Panel();
            Plugin plugin = Load("Tests.RecordingForm", panel);
            RecordingForm form = Assert.IsType<RecordingForm>(plugin.PluginHandle);
            Assert.Same(form, Assert.Single(panel.Controls.Cast<Control>()));
            Assert.Equal(DockStyle.Fill, form.Dock);
            Assert.False(form.TopLevel);
            // A class name without a dot, for a type outside any namespace, still loads.
            Assert.IsType<NoNamespaceForm>(Load("NoNamespaceForm", new Panel()).PluginHandle);
        }

        [Fact]
        public void NetActivePanelShowsOnlyThisPluginThenActivatesAndNames()
        {
            Panel panel = new Panel();
            Plugin plugin = Load("Tests.RecordingForm", panel);
            // The extra Label means the single-control check proves that ActivePanel removes the
            // panel's other controls.
            panel.Controls.Add(new Label());
            plugin.ActivePanel("Menu");
            Assert.Same(plugin.PluginHandle, Assert.Single(panel.Controls.Cast<Control>()));
            Assert.Equal(new[] { "Active", "SetName Menu" }, ((RecordingForm)plugin.PluginHandle).Calls);

            // NamedForm has no Active, yet ActivePanel still names it and puts it back into the
            // cleared panel.
            Plugin named = Load("Tests.NamedForm", panel);
            panel.Controls.Clear();
            named.ActivePanel("Other");
            Assert.Same(named.PluginHandle, Assert.Single(panel.Controls.Cast<Control>()));
            Assert.Equal("Other", ((NamedForm)named.PluginHandle).MenuName);
        }

        [Fact]
        public void NetCallsReachThePluginMethods()
        {
            Plugin plugin = Load("Tests.RecordingForm", new Panel());
            plugin.DisActivePanel();
            plugin.SetName("Menu");
            plugin.Setlanguage();
            plugin.Form_Load();
            Assert.Equal(new[] { "DisActive", "SetName Menu", "Setlanguage", "Form_Load" }, ((RecordingForm)plugin.PluginHandle).Calls);
        }

        [Fact]
        public void GetAlarmInfReturnsThePluginListOrNull()
        {
            Assert.Equal(new[] { "alarm" }, Load("Tests.RecordingForm", new Panel()).GetAlarmInf());
            // NamedForm has no CurrentAlarmText, so GetAlarmInf gives null; HostForm shows that as
            // empty text.
            Assert.Null(Load("Tests.NamedForm", new Panel()).GetAlarmInf());
        }

        [Fact]
        public void CloseDisposesTheFormAndSkipsAPluginNeverInitialised()
        {
            Plugin plugin = Load("Tests.RecordingForm", new Panel());
            plugin.Close();
            Assert.True(((Form)plugin.PluginHandle).IsDisposed);
            // A Plugin with no fields set must close without throwing.
            new Plugin().Close();
        }

        [Fact]
        public void LvPluginShowsTheViAndMessagesItOverItsQueue()
        {
            // The Guid gives each run its own queue folder.
            string queue = "PluginTests" + Guid.NewGuid().ToString("N");
            string queuePath = Path.Combine(Path.GetTempPath(), "MSMQ", queue);
            // This message is sent before Init, and the check after Init shows that Init empties
            // the queue.
            new MSMQHelper(queue).Send("CloseApp", string.Empty);
            Plugin plugin = new Plugin { PluginType = "LV", FilePath = assemblyPath, ClassName = queue };
            Panel panel = new Panel { Width = 300, Height = 200 };
            plugin.Init();
            Assert.Empty(Directory.GetFiles(queuePath));
            plugin.Insert(panel);
            Control vi = Assert.Single(panel.Controls.Cast<Control>());
            plugin.ActivePanel("Menu");
            // The panel is 300 by 200, so the VI control must end up at 0, 0, 300, 200.
            Assert.Equal(panel.ClientRectangle, vi.Bounds);
            plugin.DisActivePanel();
            plugin.Close();
            // File names sort in send order, and each first line is a label, so this checks the
            // order Active, DisActive, then CloseApp from Close.
            Assert.Equal(new[] { "Active", "DisActive", "CloseApp" }, Directory.GetFiles(queuePath).OrderBy(f => f).Select(f => File.ReadAllLines(f)[0]));
            Directory.Delete(queuePath, true);
        }

        [Fact]
        public void InitAndInsertFailOnAMissingFileOrClass()
        {
            Plugin missing = new Plugin { FilePath = "/missing/Plugin.dll", ClassName = "Tests.RecordingForm" };
            // Assert.Throws needs the exact type Exception, not a subclass, and the message must
            // name the missing path.
            Assert.Contains("/missing/Plugin.dll", Assert.Throws<Exception>(() => missing.Init()).Message);
            Panel panel = new Panel();
            Assert.Throws<Exception>(() => missing.Insert(panel));
            // Insert keeps the panel in TabPanel even when it throws.
            Assert.Same(panel, missing.TabPanel);
            Assert.Throws<Exception>(() => new Plugin { FilePath = assemblyPath, ClassName = "Tests.MissingForm" }.Init());
        }
    }
}
