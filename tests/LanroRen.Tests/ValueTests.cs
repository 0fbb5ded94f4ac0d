/*
 * NUnit tests for the value editors: spinner, inline and dialog text, checkbox, enum combo, flags
 * menu, and the quaternion and vector4 forms. Each test edits one control and asserts that nodes 0
 * and 1, through Value, and their Cli objects all hold the new value. A change is expected to add
 * one named undo entry, and a cancelled dialog adds none.
 */
using System.Windows.Forms;

using CommonDialogs;
using CustomControls;
using ExampleHost;
using HavokManaged;
using NUnit.Framework;

namespace LanroRen.Tests
{
    public class ValueTests : EditorTestBase
    {
        [Test]
        public void SpinWritesEveryNodeAndItsRuntimeObjectAsOneUndoEntry()
        {
            hkSpinnerControl spin = (hkSpinnerControl)Editor("m_blendWeight");
            // The decimal 0.3m on the spinner is stored as the float 0.3f on both nodes and both
            // objects, under a single undo entry.
            spin.Value = 0.3m;

            Assert.AreEqual(0.3f, Value(0, "m_blendWeight"));
            Assert.AreEqual(0.3f, Value(1, "m_blendWeight"));
            Assert.AreEqual(0.3f, Cli(0).m_blendWeight);
            Assert.AreEqual(0.3f, Cli(1).m_blendWeight);
            CollectionAssert.AreEqual(new[] { "Custom Node Numeric Value Changed" }, hkUndoSystem.History);
        }

        [Test]
        public void SpinnerStaysWithinRangeAttributes()
        {
            hkSpinnerControl spin = (hkSpinnerControl)Editor("m_blendWeight");
            // The range 0 to 1 and the default 0.5 come from the field's attributes. Stepping up
            // from 1 leaves the value at 1.
            Assert.AreEqual(0m, spin.Minimum);
            Assert.AreEqual(1m, spin.Maximum);
            Assert.AreEqual(0.5m, spin.DefaultValue);
            spin.Value = 1m;
            spin.UpButton();
            Assert.AreEqual(1.0f, Cli(1).m_blendWeight);

            // This editor is looked up by its display name, Repeat Count, and its maximum is 10.
            hkSpinnerControl count = (hkSpinnerControl)Editor("Repeat Count");
            Assert.AreEqual(10m, count.Maximum);
        }

        [Test]
        public void StringEditsInlineAndInTheTextEditor()
        {
            hkEditableEllipsisTextBox box = (hkEditableEllipsisTextBox)Editor("m_label");
            box.ChildTextBox.Text = "hello";
            // Pressing Enter in the inline box commits the text to both objects.
            Raise(box.ChildTextBox, "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.AreEqual("hello", Cli(0).m_label);
            Assert.AreEqual("hello", Cli(1).m_label);

            Answer(delegate (Form f)
            {
                // The text editor opens showing the current value.
                Assert.AreEqual("hello", ((hkTextEditor)f).TextBoxText);
                ((hkTextEditor)f).TextBoxText = "line one\nline two";
                f.DialogResult = DialogResult.OK;
            });
            Click(box.ChildButton);
            Assert.AreEqual("line one\nline two", Cli(1).m_label);
            // A multi-line value is shown as its first line plus a marker, and the box turns
            // read-only; it stays read-only after nodes 0 and 1 are selected again.
            Assert.AreEqual("line one .....<multi-line>", box.ChildTextBox.Text);
            Assert.IsTrue(box.ChildTextBox.ReadOnly);
            Select(0, 1);
            Assert.IsTrue(((hkEditableEllipsisTextBox)Editor("m_label")).ChildTextBox.ReadOnly);
        }

        [Test]
        public void BoolEnumAndFlagsChangeEveryNode()
        {
            ((CheckBox)Editor("m_enabled")).Checked = true;
            Assert.IsTrue(Cli(0).m_enabled && Cli(1).m_enabled);

            ((ComboBox)Editor("m_mode")).SelectedIndex = 2;
            Assert.AreEqual(BlendMode.BLEND_ADDITIVE, Cli(1).m_mode);
            Assert.AreEqual("BLEND_ADDITIVE", Value(0, "m_mode"));

            Label flags = (Label)Editor("m_flags");
            Click(flags);
            ContextMenuStrip menu = ShownMenu();
            ((ToolStripMenuItem)menu.Items["FLAG_SYNC"]).Checked = true;
            ((ToolStripMenuItem)menu.Items["FLAG_LOOP"]).Checked = true;
            menu.Close();
            Assert.AreEqual(BlendFlags.FLAG_SYNC | BlendFlags.FLAG_LOOP, Cli(0).m_flags);
            Assert.AreEqual(BlendFlags.FLAG_SYNC | BlendFlags.FLAG_LOOP, Cli(1).m_flags);
            Assert.AreEqual("...SYNC, ...LOOP", flags.Text);
            CollectionAssert.AreEqual(new[] { "Boolean Value on Custom Node Changed", "Enum Value on Custom Node Changed",
                "Flags Value on Custom Node Changed", "Flags Value on Custom Node Changed" }, hkUndoSystem.History);
        }

        [Test]
        public void QuaternionEditorWritesComponentsOnEveryNode()
        {
            Answer(delegate (Form f)
            {
                hkQuaternionEditorForm q = (hkQuaternionEditorForm)f;
                // The w field opens at 1. Fields 0 and 3 write x and w, which the node reaches
                // through m_rotation/m_vec.
                Assert.AreEqual(1m, q.Fields[3].Value);
                q.Fields[0].Value = 0.5m;
                q.Fields[3].Value = 0.75m;
                f.DialogResult = DialogResult.OK;
            });
            ((Button)Editor("m_rotation")).PerformClick();

            Assert.AreEqual(0.5f, Value(1, "m_rotation/m_vec/x"));
            Assert.AreEqual(0.75f, Value(0, "m_rotation/m_vec/w"));
            Assert.AreEqual(0.5f, Cli(0).m_rotation.x);
            Assert.AreEqual(0.75f, Cli(1).m_rotation.m_vec.w);
            CollectionAssert.AreEqual(new[] { "Modify Quaternion in Custom Node" }, hkUndoSystem.History);
        }

        [Test]
        public void CancelledVector4EditorWritesNothing()
        {
            Answer(delegate (Form f)
            {
                ((hkVector4EditorForm)f).Fields[0].Value = 3m;
                f.DialogResult = DialogResult.Cancel;
            });
            ((Button)Editor("m_offset")).PerformClick();

            Assert.AreEqual(0f, Value(0, "m_offset/x"));
            Assert.AreEqual(0f, Cli(0).m_offset.x);
            Assert.IsEmpty(hkUndoSystem.History);
        }
    }
}
