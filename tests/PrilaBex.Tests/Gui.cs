using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PrilaBex.Tests
{
    /// <summary>
    /// TalteTo as a user starts it (TalteTo.exe's own Main from bin/, which also makes bin/ the
    /// folder StartLocalPM and Jumpshot look in), in a process of its own (GuiHost.exe) with the
    /// private HOME, and there in an AppDomain whose base is bin/. The test drives the form's
    /// controls and handlers through this object, over remoting, on the form's thread.
    /// </summary>
    public class Gui : MarshalByRefObject, IDisposable
    {
        public static Gui Start(UserHome home, params string[] args) { return Start(home, false, args); }

        static bool client_channel;
        // GuiHost.exe ends with its input: the test run holds its end until the run is over.
        static readonly List<Process> hosts = new List<Process>();

        /// <summary>first: the user's first start (no settings yet).</summary>
        public static Gui Start(UserHome home, bool first, params string[] args)
        {
            if (!client_channel)
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            client_channel = true;
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "GuiHost", "bin", "GuiHost.exe");
            StringBuilder command = new StringBuilder();
            foreach (string arg in new string[] { host, UserHome.Bin, first ? "first" : "again" })
                command.Append("\"" + arg + "\" ");
            foreach (string arg in args)
                command.Append("\"" + arg + "\" ");
            Process p = home.Start("mono", command.ToString(), true);
            hosts.Add(p);
            string url = p.StandardOutput.ReadLine();
            if (url == null)
                throw new Exception("GuiHost.exe ended: " + p.StandardError.ReadToEnd());
            ThreadPool.QueueUserWorkItem(delegate { p.StandardOutput.ReadToEnd(); });
            ThreadPool.QueueUserWorkItem(delegate { p.StandardError.ReadToEnd(); });
            return (Gui)Activator.GetObject(typeof(Gui), url);
        }

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        Form form;
        Thread ui;

        public override object InitializeLifetimeService() { return null; }

        /// <summary>In GuiHost.exe: starts the window and returns this object's address.</summary>
        public string Run(string bin, bool first, string[] args)
        {
            // A user who has run it before: no first-start dialog.
            if (!first)
                Registry.CurrentUser.CreateSubKey(@"Software\Pelritor\PrilaBex").Close();
            ui = new Thread(delegate() { AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(bin, "TalteTo.exe"), args); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Wait(delegate { return Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated; }, 30, "the window");
            form = Application.OpenForms[0];
            form.Invoke(new MethodInvoker(delegate { }));
            string name = "talteto-" + Guid.NewGuid().ToString("N");
            ChannelServices.RegisterChannel(new IpcChannel(name), false);
            RemotingServices.Marshal(this, "gui");
            return "ipc://" + name + "/gui";
        }

        public void WaitClosed() { ui.Join(); }

        static void Wait(Func<bool> done, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        object OnUi(Func<object> f) { return form.Invoke(f); }

        static object Member(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f.GetValue(o);
            }
            return o.GetType().GetProperty(name, Any).GetValue(o, null);
        }

        /// <summary>A property of one of the form's fields ("app_comboBox", "Text").</summary>
        public object Get(string field, string property)
        {
            return OnUi(delegate
            {
                object o = field == "this" ? form : Member(form, field);
                foreach (string name in property.Split('.'))
                    o = Member(o, name);
                return o;
            });
        }

        public void Set(string field, string property, object value)
        {
            OnUi(delegate { object o = Member(form, field); o.GetType().GetProperty(property).SetValue(o, value, null); return null; });
        }

        /// <summary>Calls a method of the form on its thread, a handler with (null, EventArgs.Empty).</summary>
        public object Call(string method, params object[] args)
        {
            MethodInfo m = form.GetType().GetMethod(method, Any);
            if (args.Length == 0 && m.GetParameters().Length == 2)
                args = new object[] { null, EventArgs.Empty };
            try { return OnUi(delegate { return m.Invoke(form, args); }); }
            catch (TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
        }

        /// <summary>A click whose handler opens a dialog: it returns at once.</summary>
        public void ClickAsync(string handler, params object[] args)
        {
            MethodInfo m = form.GetType().GetMethod(handler, Any);
            form.BeginInvoke(new MethodInvoker(delegate { m.Invoke(form, args.Length > 0 ? args : new object[] { null, EventArgs.Empty }); }));
        }

        public void WaitFor(string field, string property, string text, int seconds)
        {
            try { Wait(delegate { return Get(field, property).ToString().Contains(text); }, seconds, ""); }
            catch (TimeoutException) { throw new TimeoutException("waited in vain for " + field + "." + property + " holding '" + text + "': " + Get(field, property)); }
        }

        Form Dialog(string type, int seconds)
        {
            Form found = null;
            Wait(delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.GetType().Name == type) found = f;
                return found != null;
            }, seconds, type);
            return found;
        }

        /// <summary>A property of a field of the dialog of this type the form shows (waits for it).</summary>
        public object DialogGet(string type, string field, string property)
        {
            Form dialog = Dialog(type, 10);
            return dialog.Invoke(new Func<object>(delegate { return Member(field == "this" ? dialog : Member(dialog, field), property); }));
        }

        public void DialogSet(string type, string field, string property, object value)
        {
            Form dialog = Dialog(type, 10);
            dialog.Invoke(new MethodInvoker(delegate { object o = Member(dialog, field); o.GetType().GetProperty(property).SetValue(o, value, null); }));
        }

        /// <summary>Clicks a button of the dialog of this type: it returns at once.</summary>
        public void DialogClick(string type, string button)
        {
            Form dialog = Dialog(type, 10);
            dialog.BeginInvoke(new MethodInvoker(((Button)Member(dialog, button)).PerformClick));
        }

        /// <summary>Ends the dialog of this type as its button with that result does.</summary>
        public void DialogClose(string type, DialogResult result)
        {
            Form dialog = Dialog(type, 10);
            dialog.Invoke(new MethodInvoker(delegate { dialog.DialogResult = result; }));
        }

        /// <summary>Closes the message box the form shows and returns its text.</summary>
        public string MessageBoxText(int seconds)
        {
            Form box = Dialog("MessageBoxForm", seconds);
            string text = (string)Member(box, "msgbox_text");
            box.Invoke(new MethodInvoker(box.Close));
            return text;
        }

        public bool MessageBoxShown() { foreach (Form f in Application.OpenForms) if (f.GetType().Name == "MessageBoxForm") return true; return false; }

        /// <summary>Types a file name into the open or save dialog the form shows and accepts it.</summary>
        public void FileDialog(string filename)
        {
            Form dialog = Dialog("DialogForm", 10);
            object owner = Member(dialog, "owner");
            dialog.Invoke(new MethodInvoker(delegate
            {
                ((Control)Member(owner, "fileNameComboBox")).Text = filename;
                typeof(System.Windows.Forms.FileDialog).GetMethod("OnClickOpenSaveButton", Any).Invoke(owner, new object[] { null, EventArgs.Empty });
            }));
        }

        /// <summary>The host list as "NAME:image" items.</summary>
        public string Hosts()
        {
            return (string)OnUi(delegate
            {
                StringBuilder s = new StringBuilder();
                foreach (ListViewItem item in ((ListView)Member(form, "hosts_listView")).Items)
                    s.AppendFormat("{0}:{1} ", item.Text, item.ImageIndex);
                return s.ToString().Trim();
            });
        }

        public string HostColumn(int index, int column)
        {
            return (string)OnUi(delegate { return ((ListView)Member(form, "hosts_listView")).Items[index].SubItems[column].Text; });
        }

        public void SelectHosts(params int[] indexes)
        {
            OnUi(delegate { ListView v = (ListView)Member(form, "hosts_listView"); v.SelectedIndices.Clear(); foreach (int i in indexes) v.Items[i].Selected = true; return null; });
        }

        public void SetHostImage(int index, int image)
        {
            OnUi(delegate { ((ListView)Member(form, "hosts_listView")).Items[index].ImageIndex = image; return null; });
        }

        public void ColumnClick(int column) { Call("hosts_listView_ColumnClick", null, new ColumnClickEventArgs(column)); }

        public void ContextMenuOpening() { Call("cluster_hosts_contextMenuStrip_Opening", null, new System.ComponentModel.CancelEventArgs()); }

        public void KeyUp(string handler, Keys key) { Call(handler, null, new KeyEventArgs(key)); }

        public void Type(string keys)
        {
            foreach (char c in keys)
                Call("output_richTextBox_KeyPress", null, new KeyPressEventArgs(c));
        }

        /// <summary>The verify rows' states, and the details the form shows for row 0.</summary>
        public string Verified(int seconds)
        {
            ListBox rows = (ListBox)Member(form, "verified_hosts_listBox");
            Wait(delegate { return (bool)OnUi(delegate { return rows.Items.Count > 1 && !Array.Exists(States(rows), s => s == "INDETERMINATE" || s == "VERIFICATION_PENDING"); }); }, seconds, "verified rows");
            return (string)OnUi(delegate
            {
                rows.SelectedIndex = 0;
                rows.Refresh();
                return string.Join(" ", States(rows)) + "\n" + Member(Member(form, "verified_launch_info_richTextBox"), "Text");
            });
        }

        static string[] States(ListBox rows)
        {
            string[] s = new string[rows.Items.Count - 1];
            for (int i = 0; i < s.Length; i++)
                s[i] = Member(rows.Items[i], "state").ToString();
            return s;
        }

        /// <summary>Closes the window the user's way (its settings are saved), without the
        /// Environment.Exit of its FormClosed handler, which would end GuiHost before it replies.</summary>
        void Close()
        {
            if (form == null)
                return;
            form.FormClosed -= (FormClosedEventHandler)Delegate.CreateDelegate(typeof(FormClosedEventHandler), form, form.GetType().GetMethod("TalteTo_FormClosed", Any));
            form.Invoke(new MethodInvoker(form.Close));
            ui.Join(10000);
            form = null;
        }

        public void Dispose()
        {
            try { Call("break_button_Click"); } catch { }
            // The job's output watcher writes to the window until it enables Execute: closing
            // the window before that ends GuiHost with the watcher's exception.
            try { WaitFor("execute_button", "Enabled", "True", 30); } catch { }
            Close();
        }
    }
}
