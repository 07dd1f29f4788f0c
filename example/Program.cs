using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonHMI.Framework.Plugin;

namespace Example
{
    /// <summary>
    /// Example host: one menu item per plug-in, a panel that shows the chosen one, and a status line with its alarms.
    /// </summary>
    public class HostForm : Form
    {
        private List<Plugin> plugins = new List<Plugin>();
        private Plugin shown = null;
        private Panel panel = new Panel { Dock = DockStyle.Fill };
        private MenuStrip menu = new MenuStrip();
        private Label alarms = new Label { Dock = DockStyle.Bottom };

        /// <summary>
        /// Loads the plug-ins given as TYPE FILE CLASS, three arguments each.
        /// </summary>
        public HostForm(string[] args)
        {
            this.Text = "HMI";
            this.Size = new Size(640, 480);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.menu);
            this.Controls.Add(this.alarms);
            for (int i = 0; i + 2 < args.Length; i += 3)
            {
                string[] parts = args[i + 2].Split('.');
                Plugin plugin = new Plugin { PluginType = args[i], FilePath = args[i + 1], ClassName = args[i + 2], Name = parts[parts.Length - 1] };
                try
                {
                    plugin.Init();
                    plugin.Insert(this.panel);
                    plugin.SetName(plugin.Name);
                    plugin.Setlanguage();
                    plugin.Form_Load();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    continue;
                }
                this.plugins.Add(plugin);
                this.menu.Items.Add(plugin.Name, null, (s, e) => this.ShowPlugin(plugin, ((ToolStripItem)s).Text));
            }
            this.panel.Resize += (s, e) => this.shown?.ResizeControl(this.panel);
            this.FormClosed += (s, e) => this.plugins.ForEach(p => p.Close());
        }

        private void ShowPlugin(Plugin plugin, string menuName)
        {
            this.shown?.DisActivePanel();
            this.shown = plugin;
            plugin.ActivePanel(menuName);
            List<string> alarmInf = plugin.GetAlarmInf();
            this.alarms.Text = alarmInf == null ? string.Empty : string.Join("; ", alarmInf);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new HostForm(args));
        }
    }

    /// <summary>
    /// Demo NET plug-in: its label shows its name, its state and whether its language was set.
    /// </summary>
    public class DemoPlugin : Form
    {
        private Label label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private string menuName = string.Empty;
        private string state = "created";
        private bool languageSet = false;

        /// <summary>
        /// Makes the form with its label.
        /// </summary>
        public DemoPlugin()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.Controls.Add(this.label);
            this.ShowState();
        }

        /// <summary>
        /// Activates the plug-in.
        /// </summary>
        public void Active()
        {
            this.state = "active";
            this.ShowState();
        }

        /// <summary>
        /// Deactivates the plug-in.
        /// </summary>
        public void DisActive()
        {
            this.state = "inactive";
            this.ShowState();
        }

        /// <summary>
        /// Sets the name shown.
        /// </summary>
        public void SetName(string MenuName)
        {
            this.menuName = MenuName;
            this.ShowState();
        }

        /// <summary>
        /// One alarm naming the plug-in while it is active, none otherwise.
        /// </summary>
        public List<string> CurrentAlarmText()
        {
            return this.state == "active" ? new List<string> { this.menuName + " is active" } : new List<string>();
        }

        /// <summary>
        /// Sets the language.
        /// </summary>
        public void Setlanguage()
        {
            this.languageSet = true;
            this.ShowState();
        }

        /// <summary>
        /// Runs the load hook.
        /// </summary>
        public void Form_Load()
        {
            this.state = "loaded";
            this.ShowState();
        }

        private void ShowState()
        {
            this.label.Text = this.menuName + ": " + this.state + (this.languageSet ? ", language set" : ", language not set");
        }
    }
}
