/*
 * Wraps one plugin panel of one of two kinds: a .NET Form loaded by reflection from an assembly,
 * or an LV component driven through LV2CSharp plus a message queue named by ClassName. Callers set
 * the properties, call Init to build the handle, Insert to place it into a Panel, and then
 * ActivePanel, DisActivePanel and Close. The pluginType string picks each branch. Init, Insert and
 * Close treat any value other than "LV" as NET, while ActivePanel, DisActivePanel, SetName and
 * Setlanguage do nothing for values other than "NET" and "LV". Optional plugin methods found by
 * reflection are skipped when absent.
 */
using System;
using System.Collections.Generic;
using LV2CSharp;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using dalveLix.CommonLibs;

namespace CommonHMI.Framework.Plugin
{
    public enum PluginType
    {
        LV,
        NET
    }

    [Serializable()]
    public class Plugin
    {
        private string name = string.Empty; //插件名称
        /// <summary>
        /// The comparisons are exact and case-sensitive, so "lv" fails the "LV" test and takes the
        /// NET path in Init.
        /// </summary>
        private string pluginType = "NET"; //插件类型：Net、LV
        /// <summary>
        /// For NET this is the full type name passed to Assembly.GetType; for LV it names the
        /// message queue created in Init.
        /// </summary>
        private string className = string.Empty; //Net插件类名
        private string filePath = string.Empty; //插件路径
        /// <summary>
        /// Holds an LV2CSharp instance for LV or a Form for NET, and every member casts it
        /// according to pluginType.
        /// </summary>
        private object pluginHandle = null; //插件句柄
        /// <summary>
        /// These six fields are filled by name lookup in CreateFormInstance and stay null when the
        /// type has no public method of that name; each caller checks for null before invoking.
        /// </summary>
        private MethodInfo activeMethod = null; //Net插件激活方法
        private MethodInfo disActiveMethod = null; //Net插件反激活方法
        private MethodInfo setNameMethod = null; //Net插件设置名称方法
        private MethodInfo currentAlarmTextMethod = null;        //Net插件获取当前告警方法
        private MethodInfo setlanguageMethod = null; //Net插件设置语言方法
        private MethodInfo form_Load = null;//Net插件加载方法
        /// <summary>
        /// This is created only in Init's LV branch, so for LV, ActivePanel, DisActivePanel and
        /// Close must follow a successful Init.
        /// </summary>
        private MSMQHelper lvMQ = null; //LV通讯消息队列
        /// <summary>
        /// Insert assigns this and ActivePanel reuses it, so ActivePanel needs a prior Insert.
        /// </summary>
        private Panel tabPanel = null;//插件加载容器

        public Plugin()
        {

        }


        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }


        public string PluginType
        {
            get
            {
                return pluginType;
            }
            set
            {
                pluginType = value;
            }
        }


        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }


        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }


        public object PluginHandle
        {
            get
            {
                return pluginHandle;
            }
            set
            {
                pluginHandle = value;
            }
        }


        /// <summary>
        /// This returns null until Insert has run.
        /// </summary>
        public object TabPanel
        {
            get
            {
                return tabPanel;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            try
            {
                // A missing file fails before either branch runs, and the catch below adds its
                // prefix to the message.
                if (!File.Exists(filePath))
                    throw new Exception("文件:" + filePath + "不存在!");
                if (this.pluginType == "LV")
                {
                    pluginHandle = new LV2CSharp.LV2CSharp(filePath);

                    //创建监听消息
                    this.lvMQ = new MSMQHelper(this.className);
                    this.lvMQ.Clear();
                }
                else
                {

                    CreateFormInstance();

                }
            }
            catch (Exception ex)
            {
                // All failures are rethrown as a plain Exception carrying the outer and inner
                // messages, so the original exception type and stack trace are not passed on.
                throw new Exception("初始化插件失败:" + ex.Message + ex.InnerException?.Message);
            }
        }


        /// <summary>
        /// 加载插件
        /// </summary>
        public void Insert(Panel TabPanel)
        {
            // The panel is stored before the file check, so it stays assigned even when the check
            // throws.
            this.tabPanel = TabPanel;
            if (!File.Exists(filePath))
                throw new Exception("文件:" + filePath + "不存在!");
            // The LV branch hands the panel to LV2CSharp, while the NET branch embeds the form as
            // a filling child control.
            if (pluginType == "LV")
            {
                ((LV2CSharp.LV2CSharp)pluginHandle).AddVI2Panel(TabPanel);
            }
            else
            {
                ((Form)pluginHandle).Dock = DockStyle.Fill;
                ((Form)this.pluginHandle).TopLevel = false;

                // WinForms only allows a Form to be added as a child control once TopLevel is
                // false, which the line above sets.
                TabPanel.Controls.Add((Form)this.pluginHandle);
                ((Form)this.pluginHandle).Show();
            }
            TabPanel.Refresh();
        }

        /// <summary>
        /// 激活面板
        /// </summary>
        public void ActivePanel(string MenuName)
        {
            try
            {
                // The NET branch clears whatever the panel holds and re-adds the form before
                // notifying it, so the form becomes the panel's only control.
                switch (pluginType)
                {
                    case "NET":
                        // With an Active method, the form is attached, Active runs, then SetName
                        // if present. Without Active, the form is attached only when SetName
                        // exists. With neither, the panel is left untouched.
                        if (this.activeMethod != null)
                        {
                            ((Form)this.pluginHandle).Dock = DockStyle.Fill;
                            ((Form)this.pluginHandle).TopLevel = false;

                            this.tabPanel.Controls.Clear();
                            this.tabPanel.Controls.Add((Form)this.pluginHandle);
                            ((Form)this.pluginHandle).Show();

                            // Active is invoked with no arguments, so a plugin method that takes
                            // parameters fails with TargetParameterCountException and is rethrown
                            // below.
                            this.activeMethod.Invoke(this.pluginHandle, null);

                            if (this.setNameMethod != null)
                            {
                                this.setNameMethod.Invoke(this.pluginHandle, new object[] { MenuName });
                            }
                        }
                        else
                        {
                            if (this.setNameMethod != null)
                            {
                                ((Form)this.pluginHandle).Dock = DockStyle.Fill;
                                ((Form)this.pluginHandle).TopLevel = false;

                                this.tabPanel.Controls.Clear();
                                this.tabPanel.Controls.Add((Form)this.pluginHandle);
                                ((Form)this.pluginHandle).Show();

                                this.setNameMethod.Invoke(this.pluginHandle, new object[] { MenuName });
                            }
                        }
                        break;
                    case "LV":
                        // LV resizes to the stored panel and then sends an "Active" command with
                        // an empty body.
                        this.ResizeControl(this.tabPanel);
                        //发送消息
                        this.lvMQ.Send("Active", string.Empty);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Reflection wraps an exception thrown inside the plugin in
                // TargetInvocationException, so the plugin's own message arrives here as
                // InnerException.
                throw new Exception(ex.Message+ ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 反激活面板
        /// </summary>
        public void DisActivePanel()
        {
            try
            {
                switch (pluginType)
                {
                    case "NET":
                        if (this.disActiveMethod != null)
                        {
                            // Only the plugin's DisActive runs; the form stays in the panel.
                            this.disActiveMethod.Invoke(this.pluginHandle, null);
                        }
                        break;
                    case "LV":
                        //发送消息
                        this.lvMQ.Send("DisActive", string.Empty);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 获取当前告警信息
        /// </summary>
        /// <returns></returns>
        public List<string> GetAlarmInf()
        {
            try
            {
                if (this.currentAlarmTextMethod != null)
                {
                    // The cast requires a List<string> return value, but a null return passes
                    // through. For LV this method is never looked up, so the result is always
                    // null.
                    return (List<string>)this.currentAlarmTextMethod.Invoke(pluginHandle, null);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Only the outer message is kept here. For a plugin exception this is the
                // TargetInvocationException text, not the plugin's own message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 加载方法
        /// </summary>
        public void Form_Load()
        {
            try
            {
                // Neither Init nor Insert calls this, so the caller decides when the plugin's
                // Form_Load runs.
                if (this.form_Load != null)
                {
                    this.form_Load.Invoke(this.pluginHandle, null);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 重新设置控件大小
        /// </summary>
        public void ResizeControl(Panel TabPanel)
        {
            // For NET this does nothing; the form already resizes through its Fill docking.
            if (pluginType == "LV")
                ((LV2CSharp.LV2CSharp)pluginHandle).ResizeControl(TabPanel);
        }


        /// <summary>
        /// 释放
        /// </summary>
        public void Close()
        {
            // A null handle means Init never succeeded, so there is nothing to close. LV gets a
            // "CloseApp" command instead of being disposed.
            if (this.pluginHandle == null)
            {

            }
            else if (this.pluginType == "LV")
            {
                lvMQ.Send("CloseApp", string.Empty);
            }
            else
            {
                ((Form)this.pluginHandle).Close();
            }
        }

        /// <summary>
        /// 创建插件实例
        /// </summary>
        private void CreateFormInstance()
        {
            try
            {
                // For example, "A.B.Form1" splits into "A", "B" and "Form1".
                string[] classNameParts = className.Split('.');
                //获取命名空间串
                string namespaceStr = string.Empty;
                for (int i = 0; i < classNameParts.Length - 1; i++)
                {
                    namespaceStr += classNameParts[i];
                    namespaceStr += ".";
                }
                // The split drops the last dot-separated segment, so "A.B.Form1" yields "A.B"; a
                // class name with no dot leaves this string empty. The result is never used afterwards.
                namespaceStr = namespaceStr.Substring(0, Math.Max(0, namespaceStr.Length - 1));
                Assembly assembly = Assembly.LoadFrom(filePath);
                // GetType returns null for an unknown name, and the GetMethod call below then
                // throws NullReferenceException, which is rethrown by the catch.
                Type formType = assembly.GetType(className);
                // GetMethod looks up by name only, so a type with several public overloads named
                // Active throws AmbiguousMatchException.
                this.activeMethod = formType.GetMethod("Active");
                this.disActiveMethod = formType.GetMethod("DisActive");
                this.setNameMethod = formType.GetMethod("SetName");
                this.currentAlarmTextMethod = formType.GetMethod("CurrentAlarmText");
                this.setlanguageMethod = formType.GetMethod("Setlanguage");
                this.form_Load = formType.GetMethod("Form_Load");
                // CreateInstance needs a public parameterless constructor, and the cast throws
                // InvalidCastException when the type is not a Form.
                this.pluginHandle = (Form)Activator.CreateInstance(formType);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 设置名称
        /// </summary>
        public void SetName(string MenuName)
        {
            try
            {
                // The LV case is an explicit no-op; unlike ActivePanel, this does not touch the
                // panel.
                switch (pluginType)
                {
                    case "NET":
                        if (this.setNameMethod != null)
                        {
                            this.setNameMethod.Invoke(this.pluginHandle, new object[] { MenuName });
                        }
                        break;
                    case "LV":
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 设置言语
        /// </summary>
        public void Setlanguage()
        {
            try
            {
                switch (pluginType)
                {
                    case "NET":
                        // Setlanguage takes no arguments, so the plugin must read the current
                        // language by its own means.
                        if (this.setlanguageMethod != null)
                        {
                            this.setlanguageMethod.Invoke(this.pluginHandle, null);
                        }
                        break;
                    case "LV":
                        break;
                }
            }
            catch (Exception ex)
            {
                // The failure message gets a prefix that marks it as a language-setting failure.
                throw new Exception("设置语言失败："+ex.Message + ex.InnerException?.Message);
            }
        }
    }
}
