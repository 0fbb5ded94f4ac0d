/*
 * Defines NUnit fixtures on EditorTestBase, and every test starts with nodes 0 and 1, both Blend
 * Generators, selected. OpenAndShowTests checks what the editor shows for a selection: the title
 * for each super type, one grid row per parameter with its type name and editor control, tinted
 * cells, and a single message row when the types are mixed. TypeAndNavigationTests changes the
 * custom type through the combo box, with the confirmation dialog answered by the base class's
 * timer. It also walks into nested parameters and back, checking the path label and the position
 * saved on each node.
 */
using System.Drawing;
using System.Windows.Forms;

using CustomControls;
using ExampleHost;
using HavokManaged;
using LanroRen;
using NUnit.Framework;

namespace LanroRen.Tests
{
    public class OpenAndShowTests : EditorTestBase
    {
        [Test]
        public void TitleFollowsSuperTypeAndEmptySelectionClearsGrid()
        {
            // The title strip is read from a private field of the host's editor.
            hkScratchPadBar bar = Field<hkScratchPadBar>(Host.Editor, "scratchPadBar");
            Assert.AreEqual("Custom Generator Editor", bar.TitleString);

            // Node 4 is expected to be of the modifier super type, so the title should follow it.
            Select(4);
            Assert.AreEqual("Custom Modifier Editor", bar.TitleString);

            Select();
            Assert.AreEqual(0, Grid.RowCount);
        }

        [Test]
        public void OneRowPerParameterWithItsEditorAndDifferencesTinted()
        {
            // This count is tied to the parameters of the Blend Generator's runtime class, so
            // adding a field there changes it.
            Assert.AreEqual(22, Grid.RowCount);
            // Column 1 holds the type name of each parameter.
            Assert.AreEqual("Real", Grid[1, Row("m_blendWeight")].Value);
            Assert.AreEqual("Bone Index", Grid[1, Row("m_boneIndex")].Value);
            Assert.AreEqual("Array of BlendSettings", Grid[1, Row("m_stages")].Value);
            Assert.IsInstanceOf<hkSpinnerControl>(Editor("Repeat Count"));
            Assert.IsInstanceOf<CheckBox>(Editor("m_enabled"));
            Assert.IsInstanceOf<ComboBox>(Editor("m_mode"));
            Assert.IsInstanceOf<Label>(Editor("m_flags"));
            Assert.IsInstanceOf<hkObjectEllipsis>(Editor("m_event"));
            Assert.IsInstanceOf<hkObjectEllipsis>(Editor("m_userData"));
            Assert.IsInstanceOf<hkEditableEllipsisTextBox>(Editor("m_ragdollBoneIndex"));
            Assert.IsInstanceOf<hkEllipsisTextBox>(Editor("m_modifier"));
            Assert.IsInstanceOf<Button>(Editor("m_rotation"));
            // Rows without an inline control show text in column 3 instead.
            Assert.AreEqual("Double-Click to Edit", Grid[3, Row("m_settings")].Value);
            Assert.AreEqual("n/a", Grid[3, Row("m_outputWeight  <==OUTPUT==>")].Value);

            // This pink (255,175,175) is expected on values that differ between the two selected
            // nodes; Repeat Count is expected to be untinted.
            Color pink = Color.FromArgb(0xff, 0xff, 0xaf, 0xaf);
            Assert.AreEqual(pink, Editor("m_blendWeight").BackColor);
            Assert.AreEqual(pink, Editor("m_label").BackColor);
            Assert.AreNotEqual(pink, Editor("Repeat Count").BackColor);
        }

        [Test]
        public void MixedTypesShowOneMessageRow()
        {
            // Nodes 0 and 2 have different custom types.
            Select(0, 2);
            Assert.AreEqual(1, Grid.RowCount);
            Assert.AreEqual("All objects must have the same type.", Grid[0, 0].Value);
            Assert.IsFalse(Field<ComboBox>(Panel, "theComboBox").Enabled);
        }
    }

    public class TypeAndNavigationTests : EditorTestBase
    {
        [Test]
        public void YesChangesTypeOfEveryNodeInOneUndoGroup()
        {
            ComboBox combo = Field<ComboBox>(Panel, "theComboBox");
            // The answer is queued first because the confirmation dialog opens modally inside the
            // Raise call below.
            Answer(Press(DialogResult.Yes));
            combo.SelectedItem = "Clip Generator";
            // Setting SelectedItem in code does not raise SelectionChangeCommitted, so the handler
            // is raised by hand.
            Raise(combo, "OnSelectionChangeCommitted", System.EventArgs.Empty);

            Assert.IsInstanceOf<ClipGenerator>(Node(0).CustomNodeCLI);
            Assert.AreEqual("Clip Generator", Node(1).CustomNodeType);
            // The change to both nodes is expected to produce a single undo entry.
            Assert.AreEqual(1, hkUndoSystem.History.Count);
            StringAssert.StartsWith("Change Custom Generators Type", hkUndoSystem.History[0]);
            // The grid is expected to be rebuilt with the new type's parameters.
            Assert.AreEqual("m_clipName", Grid[0, 0].Value);
            Assert.IsTrue(Host.File.Dirty);
        }

        [Test]
        public void NoLeavesTypeAsItWas()
        {
            ComboBox combo = Field<ComboBox>(Panel, "theComboBox");
            Answer(Press(DialogResult.No));
            combo.SelectedItem = "Clip Generator";
            Raise(combo, "OnSelectionChangeCommitted", System.EventArgs.Empty);

            Assert.AreEqual("Blend Generator", Node(1).CustomNodeType);
            // After No, the combo box should show the old type again.
            Assert.AreEqual("Blend Generator", combo.SelectedItem);
            Assert.IsEmpty(hkUndoSystem.History);
        }

        [Test]
        public void WalkInAndOutAndKeepPositionPerNode()
        {
            // Moves the current cell to the named row.
            Host.Editor.findDGVAndPickAProp("m_label");
            Assert.AreEqual(Row("m_label"), Grid.CurrentCell.RowIndex);

            // Opening a nested parameter should also save its path on the node.
            DoubleClickRow("m_settings");
            Assert.AreEqual("Top --> m_settings", Editing);
            Assert.AreEqual(2, Grid.RowCount);
            Assert.AreEqual("m_settings", Node(0).LastVisitedPosition);

            // Going back up should reselect the row that was entered.
            PanelButton("showParentPropertiesButton").PerformClick();
            Assert.AreEqual("Top", Editing);
            Assert.AreEqual(Row("m_settings"), Grid.CurrentCell.RowIndex);

            DoubleClickRow("m_stages");
            // Row 1 inside the array is element 1, which is saved as "m_stages:1".
            Raise(Grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 1));
            Assert.AreEqual("Top --> m_stages[1]", Editing);
            Assert.AreEqual("m_stages:1", Node(0).LastVisitedPosition);

            // Selecting another node and then coming back should restore the path saved in
            // LastVisitedPosition.
            Select(2);
            Select(0, 1);
            Assert.AreEqual("Top --> m_stages[1]", Editing);
            Assert.AreEqual("m_duration", Grid[0, 0].Value);
        }
    }
}
