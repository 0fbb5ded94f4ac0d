// The host's part for the example: a file of behaviour data, a current character, a node list to select and drag from, and the real hkCustomGeneratorEditor beside it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using HavokManaged;
using LanroRen;

namespace ExampleHost
{
    /// <summary>
    /// Holds the example's data and its UI side by side: the constructor fills File, Character and
    /// Nodes first and only then builds the list and the editor, and selection then flows both ways
    /// between NodeList and hkDataStore.Selection through the two handlers below.
    /// </summary>
    public class ExampleHostForm : Form
    {
        public hkRefFile File = new hkRefFile("Example.hkb");
        public hkCharacter Character = new hkCharacter("Hero");
        public List<hkBaseNode> Nodes = new List<hkBaseNode>();
        public ListBox NodeList = new ListBox();
        public hkCustomGeneratorEditor Editor;

        // The character's cached events (name, time) and variable curves (name, time, value, ...).
        private string[] m_cachedEvents = { "jump", "footstep", "land" };
        /// <summary>
        /// Paired with m_cachedEvents by index, so "jump" is at 0.8, "footstep" at 0.25 and "land"
        /// at 1.5. The times are not in order, and nothing here sorts them.
        /// </summary>
        private float[] m_cachedEventTimes = { 0.8f, 0.25f, 1.5f };
        /// <summary>
        /// Each array is flat (time, value) pairs, so the first curve has the points (0, 0), (1,
        /// 0.5) and (2, 1), and the second has (0, 2) and (1, 2). The arrays must have even length,
        /// because the loop reads index j + 1.
        /// </summary>
        private List<float[]> m_cachedCurves = new List<float[]> { new float[] { 0.0f, 0.0f, 1.0f, 0.5f, 2.0f, 1.0f }, new float[] { 0.0f, 2.0f, 1.0f, 2.0f } };
        /// <summary>
        /// Paired with m_cachedCurves by index. Each name must match a variable created in the
        /// constructor, since Find looks items up by name. A name with no match gives null, which
        /// then throws at ParentNodes.
        /// </summary>
        private string[] m_cachedCurveVariables = { "speed", "blend" };
        /// <summary>
        /// True only while OnMessage rewrites the list's selection. It stops
        /// NodeList_SelectedIndexChanged from pushing that selection back into
        /// hkDataStore.Selection while it is being mirrored.
        /// </summary>
        private bool m_updatingList;

        /// <summary>
        /// Runs before any instance is built, so each (category, name) pair is registered before
        /// the constructor creates hkCustomNode objects with the same strings. A string that
        /// differs in either place would not match its registration.
        /// </summary>
        static ExampleHostForm()
        {
            hkCustomNode.RegisterType("Generator", "Blend Generator", typeof(BlendGenerator));
            hkCustomNode.RegisterType("Generator", "Clip Generator", typeof(ClipGenerator));
            hkCustomNode.RegisterType("Modifier", "Sequence Modifier", typeof(SequenceModifier));
            hkCustomNode.RegisterType("Modifier", "Twist Modifier", typeof(TwistModifier));
            hkCustomNode.RegisterType("EventPayload", "String Payload", typeof(StringPayload));
        }

        public ExampleHostForm()
        {
            Text = "Custom Node Editor Example";
            Width = 1100;
            Height = 650;

            // The created objects are not kept here. Find later reaches "speed", "blend" and the
            // events by name through File.EnumItems, so these names must stay in step with
            // m_cachedEvents and m_cachedCurveVariables.
            new hkFloatVariable("speed", hkVariableTypeEnum.VARIABLE_TYPE_REAL, File);
            new hkFloatVariable("blend", hkVariableTypeEnum.VARIABLE_TYPE_REAL, File);
            new hkFloatVariable("isRunning", hkVariableTypeEnum.VARIABLE_TYPE_BOOL, File);
            new hkFloatVariable("stepCount", hkVariableTypeEnum.VARIABLE_TYPE_INT32, File);
            new hkFloatVariable("target", hkVariableTypeEnum.VARIABLE_TYPE_POINTER, File);
            new hkFloatVariable("aimRotation", hkVariableTypeEnum.VARIABLE_TYPE_QUATERNION, File);
            new hkCharacterProperty("armLength", hkCharacterPropertyTypeEnum.VARIABLE_TYPE_REAL, File);
            new hkCharacterProperty("maxSteps", hkCharacterPropertyTypeEnum.VARIABLE_TYPE_INT32, File);
            new hkCharacterProperty("headBone", hkCharacterPropertyTypeEnum.VARIABLE_TYPE_BONEINDEX, File);
            // The creation order differs from m_cachedEvents. That does not matter, because the
            // events are matched only by name.
            foreach (string name in new string[] { "footstep", "jump", "land" })
            {
                new hkEvent(name, File);
            }
            new hkAttribute("weight", File);
            new hkAttribute("priority", File);

            Character.Bones.AddRange(new string[] { "root", "pelvis", "spine", "head", "leftHand", "rightHand" });
            Character.RagdollInstance = new hkRagdollInstance();
            Character.RagdollInstance.m_rigidBodies.AddRange(new string[] { "pelvisBody", "spineBody", "headBody" });
            // Clearing first leaves the current-character ref holding only this character.
            hkDataStore.CurrentCharacter.ClearRefs();
            hkDataStore.CurrentCharacter.AddRef(Character.ParentNodes);

            // The order of Nodes fixes the list indices. NodeList item i must stay Nodes[i],
            // because both selection handlers map between them by index.
            Nodes.Add(new hkCustomNode("Generator", "Blend Generator", "blendA", File));
            Nodes.Add(new hkCustomNode("Generator", "Blend Generator", "blendB", File));
            Nodes.Add(new hkCustomNode("Generator", "Clip Generator", "walkClip", File));
            Nodes.Add(new hkCustomNode("Generator", "Clip Generator", "runClip", File));
            Nodes.Add(new hkCustomNode("Modifier", "Sequence Modifier", "sequence", File));
            Nodes.Add(new hkCustomNode("Modifier", "Twist Modifier", "twist", File));
            Nodes.Add(new hkCustomEventPayload("String Payload", "hitPayload", File));
            // Nodes[1] is "blendB". Setting these two leaves before the rebuild makes the two
            // nodes selected at startup (indices 0 and 1) differ in these fields.
            hkCustomNodeUtils.SetLeafValue((hkICustomNode)Nodes[1], "m_blendWeight", 0.75f);
            hkCustomNodeUtils.SetLeafValue((hkICustomNode)Nodes[1], "m_label", "second");
            foreach (hkBaseNode node in Nodes)
            {
                ((hkIRebuild)node).RebuildNew();
                // Names are added in the same order as Nodes, which keeps the index pairing.
                NodeList.Items.Add(node.Name);
            }

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            NodeList.Dock = DockStyle.Fill;
            NodeList.SelectionMode = SelectionMode.MultiExtended;
            NodeList.SelectedIndexChanged += NodeList_SelectedIndexChanged;
            NodeList.MouseMove += NodeList_MouseMove;
            split.Panel1.Controls.Add(NodeList);
            Editor = new hkCustomGeneratorEditor();
            Editor.Dock = DockStyle.Fill;
            split.Panel2.Controls.Add(Editor);
            Controls.Add(split);
            split.SplitterDistance = 180;

            // Removed again in Dispose.
            hkMessagePump.Received += OnMessage;

            // Each Add raises SelectedIndexChanged while m_updatingList is false, so the store's
            // selection becomes {blendA} and then {blendA, blendB}. This comes after the pump
            // subscription, so any SelectionChange that follows is mirrored.
            NodeList.SelectedIndices.Add(0);
            NodeList.SelectedIndices.Add(1);
        }

        /// <summary>
        /// Builds the node list from the selected indices, in index order, and hands it to the
        /// shared selection.
        /// </summary>
        private void NodeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingList)
            {
                return;
            }
            List<hkBaseNode> selected = new List<hkBaseNode>();
            foreach (int i in NodeList.SelectedIndices)
            {
                selected.Add(Nodes[i]);
            }
            hkDataStore.Selection.Select(selected);
        }

        // Dragging a node out of the list with the right mouse button.
        private void NodeList_MouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint gives ListBox.NoMatches (-1) when the pointer is not over an item,
            // hence the i >= 0 test.
            int i = NodeList.IndexFromPoint(e.Location);
            if (e.Button == MouseButtons.Right && i >= 0)
            {
                // The node object itself is wrapped, and only a Link drop is offered. DoDragDrop
                // does not return until the drag ends.
                NodeList.DoDragDrop(new DataObject(Nodes[i]), DragDropEffects.Link);
            }
        }

        /// <summary>
        /// Only three message names are handled, and any other message is ignored. For the cache
        /// requests, arg1 must be an hkSequence, or the cast throws.
        /// </summary>
        private void OnMessage(object sender, string message, object arg1, object arg2, object arg3)
        {
            if (message == "SelectionChange")
            {
                m_updatingList = true;
                NodeList.SelectedIndices.Clear();
                foreach (hkBaseNode node in hkDataStore.Selection.Nodes)
                {
                    // Selected nodes that are not in this list are skipped.
                    if (Nodes.Contains(node))
                    {
                        NodeList.SelectedIndices.Add(Nodes.IndexOf(node));
                    }
                }
                m_updatingList = false;
            }
            else if (message == "CacheEventsRequest")
            {
                hkSequence sequence = (hkSequence)arg1;
                for (int i = 0; i < m_cachedEvents.Length; i++)
                {
                    hkEventTrigger trigger = new hkEventTrigger();
                    trigger.Event.AddRef(Find(m_cachedEvents[i]).ParentNodes);
                    trigger.Time = m_cachedEventTimes[i];
                    // The triggers are appended to whatever the sequence already holds, since
                    // nothing is cleared first.
                    sequence.EventTriggers.AddRef(trigger.ParentNodes);
                }
            }
            else if (message == "CacheVariablesRequest")
            {
                hkSequence sequence = (hkSequence)arg1;
                for (int i = 0; i < m_cachedCurves.Count; i++)
                {
                    hkFloatCurve curve = new hkFloatCurve();
                    curve.Variable.AddRef(Find(m_cachedCurveVariables[i]).ParentNodes);
                    // Steps two at a time: j is a time and j + 1 is its value.
                    for (int j = 0; j < m_cachedCurves[i].Length; j += 2)
                    {
                        hkFloatCurvePoint point = new hkFloatCurvePoint();
                        point.Time = m_cachedCurves[i][j];
                        point.Value = m_cachedCurves[i][j + 1];
                        curve.CurvePoints.AddRef(point.ParentNodes);
                    }
                    sequence.FloatCurves.AddRef(curve.ParentNodes);
                }
            }
        }

        /// <summary>
        /// A linear scan over the file's hkBaseNode items. The first item whose name matches wins,
        /// and null comes back when none matches.
        /// </summary>
        private hkBaseNode Find(string name)
        {
            foreach (hkIRefFileItem item in File.EnumItems(typeof(hkBaseNode), "", 1, -1))
            {
                if (item.Name == name)
                {
                    return (hkBaseNode)item;
                }
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing keeps the pump from calling OnMessage on a disposed form.
            hkMessagePump.Received -= OnMessage;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Windows Forms and OLE drag-and-drop both need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleHostForm());
        }
    }
}
