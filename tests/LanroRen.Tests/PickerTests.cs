/*
 * NUnit tests that drive the editor's picker, drag-and-drop, list and context-menu controls
 * through the EditorTestBase helpers. A test usually hands Answer the handlers for the dialogs the
 * next actions open, then fires a control by clicking it or by raising its protected On* handler
 * by name. It then asserts on the node value read through Value, on the matching field of the
 * object Cli returns, and often on the undo history. Nodes 0 and 1 are edited together unless a
 * test selects another node.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CommonDialogs;
using CustomControls;
using ExampleHost;
using HavokManaged;
using NUnit.Framework;

namespace LanroRen.Tests
{
    public class PickerTests : EditorTestBase
    {
        /// <summary>
        /// Sets the binding mode in column 2 of the m_blendWeight row, then raises
        /// OnSelectionChangeCommitted itself, because assigning SelectedItem in code does not fire
        /// SelectionChangeCommitted.
        /// </summary>
        private void ChooseMode(string mode)
        {
            ComboBox combo = (ComboBox)Grid.GetControl(2, Row("m_blendWeight"));
            combo.SelectedItem = mode;
            Raise(combo, "OnSelectionChangeCommitted", System.EventArgs.Empty);
        }

        [Test]
        public void BindToVariableThenCharacterPropertyThenBackToFixed()
        {
            Answer(delegate (Form f)
            {
                // Variable mode offers only the two variables, blend and speed.
                CollectionAssert.AreEqual(new[] { "blend", "speed" }, Listed(f));
                Pick("speed")(f);
            });
            ChooseMode("Variable");
            // Node 1's value and node 0's m_variableBindings entry both name speed, so the binding
            // reaches every selected node.
            Assert.AreEqual("speed", ((hkBaseNode)Target(Value(1, "m_blendWeight"))).Name);
            Assert.AreEqual("speed", ((hkBaseNode)Cli(0).m_variableBindings["m_blendWeight"]).Name);

            // Character mode opens a second picker; it is answered with armLength.
            Answer(Pick("armLength"));
            ChooseMode("Character");
            Assert.AreEqual("armLength", ((hkBaseNode)Target(Value(0, "m_blendWeight"))).Name);

            // Fixed mode opens no dialog and needs no Answer: the value becomes a float again and
            // the binding key is removed.
            ChooseMode("Fixed");
            Assert.IsInstanceOf<float>(Value(1, "m_blendWeight"));
            Assert.IsFalse(Cli(1).m_variableBindings.ContainsKey("m_blendWeight"));
            // Each of the three mode changes adds one undo entry.
            Assert.AreEqual(3, hkUndoSystem.History.Count);
        }

        [Test]
        public void EllipsisPickersListTheFilesItemsAndWriteThePick()
        {
            Answer(delegate (Form f)
            {
                // The event list starts with "(none)", so jump is third in the list but is stored
                // as 1 on both objects.
                CollectionAssert.AreEqual(new[] { "(none)", "footstep", "jump", "land" }, Listed(f));
                Pick("jump")(f);
            });
            ((hkObjectEllipsis)Editor("m_event")).ChildButton.PerformClick();
            Assert.AreEqual("jump", ((hkBaseNode)Target(Value(1, "m_event"))).Name);
            Assert.AreEqual(1, Cli(0).m_event);
            Assert.AreEqual(1, Cli(1).m_event);

            Answer(delegate (Form f)
            {
                // Variables are listed with their type in parentheses. Picking one stores the node
                // object itself in m_userData rather than an index.
                CollectionAssert.AreEqual(new[] { "(none)", "target (VARIABLE_TYPE_POINTER)" }, Listed(f));
                Pick("target (VARIABLE_TYPE_POINTER)")(f);
            });
            ((hkObjectEllipsis)Editor("m_userData")).ChildButton.PerformClick();
            Assert.AreEqual("target", ((hkBaseNode)Cli(1).m_userData).Name);

            // Two answers cover the two clicks that follow, in order.
            Answer(Pick("hitPayload"), Pick("priority"));
            ((hkObjectEllipsis)Editor("m_payload")).ChildButton.PerformClick();
            ((hkObjectEllipsis)Editor("m_attributeIndex")).ChildButton.PerformClick();
            Assert.IsInstanceOf<StringPayload>(Cli(0).m_payload);
            Assert.AreEqual(1, Cli(1).m_attributeIndex);
        }

        [Test]
        public void CancelledPickerChangesNothing()
        {
            Answer(Press(DialogResult.Cancel));
            ((hkObjectEllipsis)Editor("m_variableIndex")).ChildButton.PerformClick();
            // A reference count of 0 shows that cancelling took no reference, and no undo entry is
            // written.
            Assert.AreEqual(0, ((hkIRefBase)Value(0, "m_variableIndex")).RefCount);
            Assert.IsEmpty(hkUndoSystem.History);
        }

        [Test]
        public void BonePickersAndBoneWeightResize()
        {
            // The bone dialog lists six bones as "index  -  name"; the second answer serves the
            // ragdoll bone picker.
            Answer(delegate (Form f)
            {
                Assert.AreEqual(6, ((hkSelectBoneForm)f).BoneList.Items.Count);
                Pick("3  -  head")(f);
            }, Pick("2  -  headBody"));
            hkEditableEllipsisTextBox bone = (hkEditableEllipsisTextBox)Editor("m_boneIndex");
            Click(bone.ChildButton);
            Click(((hkEditableEllipsisTextBox)Editor("m_ragdollBoneIndex")).ChildButton);
            Assert.AreEqual(3, Cli(1).m_boneIndex);
            // The field gets the bone index, and the text box shows the chosen entry's label.
            Assert.AreEqual("3  -  head", bone.ChildTextBox.Text);
            Assert.AreEqual(2, Cli(0).m_ragdollBoneIndex);

            DoubleClickRow("m_boneWeights");
            DoubleClickRow("m_boneWeights");
            // After the m_boneWeights row has been double-clicked twice, the resize button is
            // shown.
            Assert.IsTrue(PanelButton("resizeButton").Visible);
            // Resizing grows the weight array to the six bones, and each row is labelled with its
            // bone, so row 3 reads "3  -  head".
            PanelButton("resizeButton").PerformClick();
            Assert.AreEqual(6, Grid.RowCount);
            Assert.AreEqual("3  -  head", Grid[0, 3].Value);
            Assert.AreEqual(6, Cli(1).m_boneWeights.m_boneWeights.Count);

            // Once the current character's refs are cleared and the list is reopened, rows show
            // plain indices such as "0" instead of bone names.
            hkDataStore.CurrentCharacter.ClearRefs();
            PanelButton("showParentPropertiesButton").PerformClick();
            DoubleClickRow("m_boneWeights");
            Assert.AreEqual("0", Grid[0, 0].Value);
        }

        [Test]
        public void ListAddMoveAndRemoveOnEveryNode()
        {
            // Marks the first stage on both nodes with a duration of 5 so that its later position
            // can be tracked.
            hkCustomNodeUtils.SetLeafValue(Node(0), "m_stages:0/m_duration", 5.0f);
            hkCustomNodeUtils.SetLeafValue(Node(1), "m_stages:0/m_duration", 5.0f);
            DoubleClickRow("m_stages");
            PanelButton("addElementButton").PerformClick();
            // Three rows after one add means each node started with two stages.
            Assert.AreEqual(3, Grid.RowCount);
            Assert.AreEqual(3, Cli(1).m_stages.Count);

            // Selects row 0, so the marked stage moves down to index 1 on both the node and the
            // object.
            Grid.MoveToCell(0, 0, true);
            Raise(PanelButton("moveDownButton"), "OnClick", System.EventArgs.Empty);
            Assert.AreEqual(5.0f, Value(1, "m_stages:1/m_duration"));
            Assert.AreEqual(5.0f, Cli(0).m_stages[1].m_duration);
            Assert.IsTrue(PanelButton("moveUpButton").Enabled);

            // Removing leaves two stages on node 1.
            Raise(PanelButton("removeElementButton"), "OnClick", System.EventArgs.Empty);
            Assert.AreEqual(2, Cli(1).m_stages.Count);
            Assert.AreEqual(0.0f, Cli(1).m_stages[1].m_duration);
            // Each list action adds one undo entry, in the order performed.
            CollectionAssert.AreEqual(new[] { "Add Array Element to Custom Node", "Move Array Element Down in Custom Node",
                "Remove Array Element from Custom Node" }, hkUndoSystem.History);
        }

        /// <summary>
        /// Allowed effects are All and the current effect is None, so any change to Effect comes
        /// from the control's OnDragOver.
        /// </summary>
        private static DragEventArgs Drag(object node)
        {
            return new DragEventArgs(new DataObject(node), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        }

        [Test]
        public void PickDropAndFollowChildren()
        {
            Answer(delegate (Form f)
            {
                // The child picker leaves out blendA and twist, while walkClip can be picked.
                List<string> listed = Listed(f);
                Assert.IsFalse(listed.Contains("blendA"));
                Assert.IsFalse(listed.Contains("twist"));
                Pick("walkClip")(f);
            });
            Click(((hkEllipsisTextBox)Editor("m_child")).ChildButton);
            Assert.IsInstanceOf<ClipGenerator>(Cli(1).m_child);

            hkEllipsisTextBox slot = (hkEllipsisTextBox)Editor("m_child");
            // Node 3 is accepted: the effect becomes All, and after the drop node 0's child is the
            // same object as node 3's.
            DragEventArgs drag = Drag(Host.Nodes[3]);
            Raise(slot, "OnDragOver", drag);
            Assert.AreEqual(DragDropEffects.All, drag.Effect);
            Raise(slot, "OnDragDrop", drag);
            Assert.AreSame(Node(3).CustomNodeCLI, Cli(0).m_child);

            DoubleClickRow("m_children");
            // With the m_children list open, dropping node 2 on the grid puts its object first in
            // node 1's list.
            Raise(Grid, "OnDragDrop", Drag(Host.Nodes[2]));
            Assert.AreSame(Node(2).CustomNodeCLI, Cli(1).m_children[0]);

            // Double-clicking the child row selects node 2, and the panel's combo shows its type.
            Raise(Grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 0));
            CollectionAssert.AreEqual(new[] { Host.Nodes[2] }, hkDataStore.Selection.Nodes);
            Assert.AreEqual("Clip Generator", Field<ComboBox>(Panel, "theComboBox").SelectedItem);
        }

        [Test]
        public void DropOfTheWrongKindIsRefused()
        {
            hkEllipsisTextBox slot = (hkEllipsisTextBox)Editor("m_child");
            // Node 5 is refused: the effect stays None, and dropping anyway still leaves m_child
            // null.
            DragEventArgs drag = Drag(Host.Nodes[5]);
            Raise(slot, "OnDragOver", drag);
            Assert.AreEqual(DragDropEffects.None, drag.Effect);
            Raise(slot, "OnDragDrop", drag);
            Assert.IsNull(Cli(0).m_child);
        }

        [Test]
        public void SequenceModifierLoadsCachedEventsAndVariables()
        {
            // The load button shows only while node 4 is selected, not for the default selection
            // or for node 5.
            Assert.IsFalse(PanelButton("loadEventsButton").Visible);
            Select(4);
            Assert.IsTrue(PanelButton("loadEventsButton").Visible);
            SequenceModifier cli = (SequenceModifier)Node(4).CustomNodeCLI;

            // The first load is answered No then OK, the second Yes then OK. The different results
            // (time 0.8, then 0.25 and six events) show the yes/no answer changes how the cached
            // events are written.
            Answer(Press(DialogResult.No), Press(DialogResult.OK), Press(DialogResult.Yes), Press(DialogResult.OK));
            Raise(PanelButton("loadEventsButton"), "OnClick", System.EventArgs.Empty);
            Assert.AreEqual("footstep", ((hkBaseNode)Target(Value(4, "m_eventSequencedData:0/m_events:0/m_event/m_id"))).Name);
            Assert.AreEqual(0.8f, cli.m_eventSequencedData[0].m_events[1].m_time);
            Assert.AreEqual(1, cli.m_eventSequencedData[0].m_events[1].m_event.m_id);
            Raise(PanelButton("loadEventsButton"), "OnClick", System.EventArgs.Empty);
            Assert.AreEqual(6, cli.m_eventSequencedData[0].m_events.Count);
            Assert.AreEqual(0.25f, cli.m_eventSequencedData[0].m_events[1].m_time);

            // Loading variables offers only speed; picking it writes index 0 and three samples.
            Answer(delegate (Form f)
            {
                CollectionAssert.AreEqual(new[] { "speed" }, Listed(f));
                Pick("speed")(f);
            }, Press(DialogResult.OK));
            Raise(PanelButton("loadVariablesButton"), "OnClick", System.EventArgs.Empty);
            Assert.AreEqual(0, cli.m_realVariableSequencedData[0].m_variableIndex);
            Assert.AreEqual(3, cli.m_realVariableSequencedData[0].m_samples.Count);
            Assert.AreEqual(0.5f, cli.m_realVariableSequencedData[0].m_samples[1].m_value);

            Select(5);
            Assert.IsFalse(PanelButton("loadEventsButton").Visible);
        }

        [Test]
        public void RightClickShowsTheDescription()
        {
            // Right-clicking 5 pixels inside a row's name cell opens a menu whose first item is
            // that field's description; m_label shows the fallback text.
            Rectangle cell = Grid.GetCellDisplayRectangle(0, Row("m_blendWeight"), false);
            Raise(Grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0));
            ContextMenuStrip menu = ShownMenu();
            Assert.AreEqual("How much of the child is blended in.", menu.Items[0].Text);
            menu.Close();

            cell = Grid.GetCellDisplayRectangle(0, Row("m_label"), false);
            Raise(Grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0));
            menu = ShownMenu();
            Assert.AreEqual("No description given.", menu.Items[0].Text);
            menu.Close();
        }
    }
}
