/*
 * Serves as the NUnit base for the editor tests, which must run on a single-threaded apartment as
 * WinForms needs. Before each test it clears undo history, shows the example host, and pulls the
 * editor panel and its grid out of private fields by reflection. It also starts a 50 ms timer that
 * answers modal dialogs from a queue. Helpers stand in for user actions by calling the controls'
 * protected On... handlers and then pumping messages, and they read results back from nodes, the
 * grid and private fields. Teardown disposes the timer and host and, after a passing test, fails
 * if any queued answer went unused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using CustomControls;
using ExampleHost;
using HavokManaged;
using LanroRen;
using NUnit.Framework;

[assembly: Apartment(ApartmentState.STA)]

namespace LanroRen.Tests
{
    /// <summary>
    /// Opens the example host with its two Blend Generators selected, and drives the real editor
    /// through its controls; modal dialogs are answered from a timer.
    /// </summary>
    public class EditorTestBase
    {
        protected ExampleHostForm Host;
        protected hkCustomNodeEditorPanel Panel;
        protected hkDataGridView Grid;
        /// <summary>
        /// Pending dialog answers, oldest first; AnswerDialog takes them from the front, and
        /// CloseHost requires the list to be empty after a passing test.
        /// </summary>
        private List<Action<Form>> m_answers = new List<Action<Form>>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it still fires while a modal dialog's own
        /// message loop is running inside ShowDialog.
        /// </summary>
        private System.Windows.Forms.Timer m_timer;

        [SetUp]
        public void OpenHost()
        {
            hkUndoSystem.History.Clear();
            m_answers.Clear();
            Host = new ExampleHostForm();
            Host.Show();
            // Pumps pending window messages so the shown host has handled them before its controls
            // are read.
            Application.DoEvents();
            // The strings must match the private field names; a missing one throws
            // MissingFieldException.
            Panel = Field<hkCustomNodeEditorPanel>(Host.Editor, "theEditor");
            Grid = Field<hkDataGridView>(Panel, "theGrid");
            // Cleared again after the host has opened, so anything recorded while opening is
            // dropped and tests can expect an exact history count.
            hkUndoSystem.History.Clear();
            m_timer = new System.Windows.Forms.Timer();
            m_timer.Interval = 50;
            m_timer.Tick += AnswerDialog;
            m_timer.Start();
        }

        [TearDown]
        public void CloseHost()
        {
            m_timer.Dispose();
            Host.Dispose();
            // The unused-answer check is skipped on failure so that it does not stack a second
            // failure on top of the real one.
            if (TestContext.CurrentContext.Result.Outcome.Status == NUnit.Framework.Interfaces.TestStatus.Passed)
            {
                Assert.IsEmpty(m_answers, "a dialog that was expected did not open");
            }
        }

        protected static T Field<T>(object obj, string name)
        {
            // Walks up the base types because GetField on a derived type does not return private
            // fields declared in a base class.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fi != null)
                {
                    return (T)fi.GetValue(obj);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Calls a protected On... method, as the control does when the user acts.
        /// </summary>
        protected static void Raise(object control, string method, EventArgs e)
        {
            for (Type t = control.GetType(); t != null; t = t.BaseType)
            {
                // Picks the overload whose parameter is e's runtime type; for example, Click
                // passes MouseEventArgs, so OnMouseClick(MouseEventArgs) is found. Exceptions from
                // the handler reach the test wrapped in TargetInvocationException.
                MethodInfo mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { e.GetType() }, null);
                if (mi != null)
                {
                    mi.Invoke(control, new object[] { e });
                    Application.DoEvents();
                    return;
                }
            }
            throw new MissingMethodException(method);
        }

        protected static void Click(Control c)
        {
            // Left button, one click, at point (1,1), with zero wheel delta.
            Raise(c, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>
        /// Queues answers for the next modal dialogs, in order.
        /// </summary>
        protected void Answer(params Action<Form>[] answers)
        {
            m_answers.AddRange(answers);
        }

        protected static Action<Form> Press(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it, and ShowDialog returns that value to
            // the code under test.
            return delegate (Form f) { f.DialogResult = result; };
        }

        protected static Action<Form> Pick(params string[] names)
        {
            return delegate (Form f)
            {
                // Any dialog that is not the object picker is cast as the bone picker, so another
                // dialog type throws InvalidCastException here; the old selection is cleared so
                // that only the named items end up selected.
                ListBox list = f is CommonDialogs.hkSelectObjectsForm ? ((CommonDialogs.hkSelectObjectsForm)f).ItemList : ((CommonDialogs.hkSelectBoneForm)f).BoneList;
                list.ClearSelected();
                foreach (string name in names)
                {
                    int i = list.FindStringExact(name);
                    // FindStringExact gives -1 when no item matches.
                    Assert.GreaterOrEqual(i, 0, name + " is not listed");
                    list.SetSelected(i, true);
                }
                f.DialogResult = DialogResult.OK;
            };
        }

        protected static List<string> Listed(Form f)
        {
            List<string> items = new List<string>();
            foreach (object o in ((CommonDialogs.hkSelectObjectsForm)f).ItemList.Items)
            {
                items.Add(o.ToString());
            }
            return items;
        }

        private void AnswerDialog(object sender, EventArgs e)
        {
            // Scans from the most recently opened form and applies at most one answer per tick. A
            // dialog opened from another dialog is therefore answered on a later tick, and with no
            // modal form showing, the answer waits.
            for (int i = Application.OpenForms.Count - 1; i >= 0 && m_answers.Count > 0; i--)
            {
                Form f = Application.OpenForms[i];
                if (f.Modal && f.Visible)
                {
                    Action<Form> answer = m_answers[0];
                    m_answers.RemoveAt(0);
                    answer(f);
                    return;
                }
            }
        }

        protected void Select(params int[] nodes)
        {
            List<hkBaseNode> list = new List<hkBaseNode>();
            foreach (int i in nodes)
            {
                // The numbers index Host.Nodes; with no arguments, an empty selection is made.
                list.Add(Host.Nodes[i]);
            }
            hkDataStore.Selection.Select(list);
            Application.DoEvents();
        }

        protected hkICustomNode Node(int i)
        {
            return (hkICustomNode)Host.Nodes[i];
        }

        protected BlendGenerator Cli(int i)
        {
            // The cast holds only while the node's type is a Blend Generator; after a type change
            // to Clip Generator it throws.
            return (BlendGenerator)Node(i).CustomNodeCLI;
        }

        protected object Value(int node, string path)
        {
            bool ok = false;
            // The success flag is discarded; only the returned value is used.
            return hkCustomNodeUtils.GetValue(Node(node), path, ref ok);
        }

        protected static object Target(object theRef)
        {
            hkIRefBase r = (hkIRefBase)theRef;
            // Gives the owner of the first reference, or null when nothing is referenced.
            return r.RefCount == 0 ? null : r.GetRef(0).OwnerObj;
        }

        protected int Row(string name)
        {
            for (int row = 0; row < Grid.RowCount; row++)
            {
                // Compares the name against the column 0 value of each row and returns the first
                // match, so the full label must be given, including any suffix.
                if (name.Equals(Grid[0, row].Value))
                {
                    return row;
                }
            }
            throw new ArgumentException("no row " + name);
        }

        protected Control Editor(string name)
        {
            // Column 3 holds the value editor of a row.
            return Grid.GetControl(3, Row(name));
        }

        protected void DoubleClickRow(string name)
        {
            Raise(Grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, Row(name)));
        }

        protected string Editing
        {
            // Reads the path text the tests expect, such as "Top --> m_settings".
            get { return Field<Label>(Panel, "editingTextBox").Text; }
        }

        protected Button PanelButton(string name)
        {
            return Field<Button>(Panel, name);
        }

        /// <summary>
        /// The context menu on show (Mono keeps every tool strip in ToolStripManager.toolstrips).
        /// </summary>
        protected static ContextMenuStrip ShownMenu()
        {
            // The field exists only in Mono; on another runtime fi is null and the next line
            // throws. An entry whose weak target has been collected yields null and is skipped.
            FieldInfo fi = typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic);
            foreach (WeakReference w in (System.Collections.IList)fi.GetValue(null))
            {
                ContextMenuStrip menu = w.Target as ContextMenuStrip;
                if (menu != null && menu.Visible)
                {
                    return menu;
                }
            }
            return null;
        }
    }
}
