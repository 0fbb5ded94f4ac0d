/*
 * Drives a property grid for one or more selected custom behaviour nodes. Populate stores the
 * selection and rebuilds a per-node navigation state from the path saved in the first node's
 * LastVisitedPosition; FillGrid then turns the first node's current level into rows, with one
 * editor control per value. m_theStack holds one StackElement per selected node, all at the same
 * depth, so navigation (push on double-click, pop on the parent button) and every edit through
 * SetValue are replayed on each node by index, while only element 0 is displayed. Edits are
 * wrapped in undo groups, and variable bindings are unhooked and rehooked around changes.
 * RebuildNode marks the graph dirty and re-resolves the stored path; callers usually follow it
 * with FillGrid. m_initializing must be set around any programmatic control change so the change
 * handlers do not write back.
 */
#pragma warning disable CS0108 // hiding inherited member
#pragma warning disable CS0219 // Unused variables.
#pragma warning disable CS0414 // Field assigned but never read.
#pragma warning disable CS0169 // Unused Fields
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Havok;
using HavokManaged;

using CommonDialogs;

using CustomControls;

namespace LanroRen
{
	public class hkCustomNodeEditorPanel : UserControl
	{
        /// <summary>
        /// Returns the first selected node, which is the one whose data the grid displays; null
        /// when nothing is selected.
        /// </summary>
        protected hkBaseNode GetBaseNode()
        {
            if (m_nodes.Count <= 0)
            {
                return null;
            }

            return m_nodes[0];
        }

        /// <summary>
        /// Same lookup as GetBaseNode but cast with as, so a selected node that does not implement
        /// hkICustomNode yields null rather than an exception.
        /// </summary>
        protected hkICustomNode GetCustomNode()
        {
            if (m_nodes.Count <= 0)
            {
                return null;
            }

            return m_nodes[0] as hkICustomNode;
        }

        /// <summary>
        /// Index-based lookup that returns null for any index at or past the end of the selection.
        /// </summary>
        protected hkBaseNode GetBaseNode(int i)
        {
            if (m_nodes.Count <= i)
            {
                return null;
            }

            return m_nodes[i];
        }

        protected hkICustomNode GetCustomNode(int i)
        {
            if (m_nodes.Count <= i)
            {
                return null;
            }

            return m_nodes[i] as hkICustomNode;
        }

        /// <summary>
        /// Returns a copy, so callers iterating it are unaffected if Populate later replaces the
        /// contents of m_nodes.
        /// </summary>
        protected List<hkBaseNode> GetBaseNodes()
        {
            return new List<hkBaseNode>(m_nodes);
        }

        /// <summary>
        /// Converts every selected node while keeping positions aligned with m_nodes and
        /// m_theStack; a node that is not a custom node leaves a null at its index instead of
        /// shifting the others.
        /// </summary>
        protected List<hkICustomNode> GetCustomNodes()
        {
            List<hkICustomNode> customNodes = new List<hkICustomNode>();

            for (int i = 0; i < m_nodes.Count; i++)
            {
                customNodes.Add(m_nodes[i] as hkICustomNode);
            }

            return customNodes;
        }

        protected int GetNodeCount()
        {
            return m_nodes.Count;
        }

        protected bool IsMultipleSelection()
        {
            return m_nodes.Count > 1;
        }

        /// <summary>
        /// The current selection, filled only by Populate. Index i here, in GetCustomNodes and in
        /// m_theStack all refer to the same node.
        /// </summary>
        protected List<hkBaseNode> m_nodes = new List<hkBaseNode>();

        // This is a stack that allows the grid to display the following items:
        // Top-Level data items for a custom node
        // Top-Level data array items for a custom node
        // Sub-Data items (data that is the child, or the index into a list)
        // Sub-Data Array Items (i.e., the items of the databyte array)
        // Sub-sub data items (e.g., equalsbefore int)
        // Sub-sub data array items (e.g., equalsbefore array items)
        // At any level, the data may be an error condition like not-found, or not-initialized

        // For each level in the tree, we need to have something in the stack
        // However, the typical pattern is that Array Items will be paired adjacent to
        // a data item, either at the end (say, a data array) or the start (say, an equalsbeforearray item).
        // Also, the typical pattern is that there is one array item adjacent, but
        // in the case where the values are bone weights, etc., we need multiple,
        // so we handle that.

        // Also, we need to keep track of the hierarchies, so we have a TitleString
        public class StackElement
        {
            /// <summary>
            /// Breadcrumb shown in the Editing label. It is "Top" at the root, extended with "
            /// --&gt; name" per structure entered and "[i]" per array element, e.g. "Top --&gt;
            /// m_events[2]". updateTitleAndButtons treats exactly "Top" as the root level.
            /// </summary>
            public string TitleString = "";

            // At each level in the stack, we store the index maps into the property and parameter lists
            public System.Collections.Generic.List<int> PropInfoIdxMap = new System.Collections.Generic.List<int>();
            /// <summary>
            /// Parallel to PropInfoIdxMap: entry r is the index into ParameterList.Names and Values
            /// for grid row r, so row numbers are display positions, not list positions. Both maps
            /// are filled only by the structure constructor and stay empty for arrays.
            /// </summary>
            public System.Collections.Generic.List<int> ParameterIdxMap = new System.Collections.Generic.List<int>();
            /// <summary>
            /// Path from the node root in the stored-position syntax, with names joined by '/' and
            /// array indexes by ':', e.g. "m_eventSequencedData:0/m_events". FillGrid saves the
            /// displayed element's value as the node's LastVisitedPosition.
            /// </summary>
            public string TraceString = "";
            /// <summary>
            /// Property name or array index text used to reach this level; empty at the root.
            /// </summary>
            public string ParameterName = "";

            /// <summary>
            /// The runtime object for this level, which is the node's CLI object at the root.
            /// Immediate edits in SetValue and the quaternion editor write straight into it as well
            /// as into the parameter list.
            /// </summary>
            public object DataObj;
            /// <summary>
            /// Editable mirror of DataObj's fields for a structure level; null for array levels.
            /// </summary>
            public hkCustomParameterList ParameterList;
            /// <summary>
            /// All public properties of the level's type; PropInfoIdxMap picks the displayed ones
            /// from it by row.
            /// </summary>
            public System.Reflection.PropertyInfo[] PropInfoArray;

            /// <summary>
            /// The list shown at an array level, where rows are its indexes. Add, remove, swap and
            /// resize operate on this list for every node.
            /// </summary>
            public hkList<object> ArrayData;
            /// <summary>
            /// Element type used for type strings, editor choice and growing or resizing the list.
            /// </summary>
            public System.Type ArrayDataType;
            /// <summary>
            /// The property that holds the array on the parent object. Its attributes apply to
            /// every element, which is why GetPropInfo returns it for any row.
            /// </summary>
            public PropertyInfo ArrayPropInfo;
            /// <summary>
            /// Records which constructor built the element, and so whether rows come from ArrayData
            /// or from the parameter maps.
            /// </summary>
            public bool IsArray;
            /// <summary>
            /// Weight flags are set by PropagateBoneFlagsDownwards when the parent object is an
            /// hkbBoneWeightArray; they make FillGridWithArray label rows with bone names and show
            /// the resize button.
            /// </summary>
            public bool ArrayIsBoneWeights;
            public bool ArrayIsRagdollBoneWeights;
            /// <summary>
            /// Index flags are set by the array constructor for Int16 arrays whose property has the
            /// bone-index role, split by the role's ragdoll flag.
            /// </summary>
            public bool ArrayIsBoneIndexes;
            public bool ArrayIsRagdollBoneIndexes;


            /// <summary>
            /// Inherited downward: once any ancestor property carries the ragdoll role flag, bone
            /// index and bone weight arrays below it switch to their ragdoll variants.
            /// </summary>
            public bool SomeParentHasRagdollFlag;


            // Constructor for non-Array custom parameters
            public StackElement(string titleString, string traceString, string parameterName, object dataObject,
                hkCustomParameterList parameterList, PropertyInfo[] propInfoArray)
            {
                TitleString = titleString;
                TraceString = traceString;
                ParameterName = parameterName;
                DataObj = dataObject;
                ParameterList = parameterList;
                PropInfoArray = propInfoArray;
                ArrayData = null;
                ArrayDataType = null;
                ArrayPropInfo = null;
                IsArray = false;
                ArrayIsBoneWeights = false;
                ArrayIsRagdollBoneWeights = false;
                ArrayIsBoneIndexes = false;
                ArrayIsRagdollBoneIndexes = false;
                SomeParentHasRagdollFlag = false;

                // Populate stuff

                hkCustomParameterListIterator iter = new hkCustomParameterListIterator(DataObj, ParameterList, true);

                // The iterator walks DataObj together with ParameterList, and each step yields one
                // displayable property; both of its indexes are recorded so row r maps back to the
                // reflected property and to the parameter slot. FillGridWithStruct runs the same
                // iterator with the same third argument, so its rows line up one-to-one with
                // these.
                while (iter.Next())
                {
                    PropInfoIdxMap.Add(iter.PropListIdx);
                    ParameterIdxMap.Add(iter.ParamListIdx);
                }
            }


            // Constructor for Array type custom parameters
            public StackElement(string titleString, string traceString, string parameterName, object dataObject,
                hkList<object> arrayData, System.Type arrayDataType, PropertyInfo arrayPropInfo)
            {
                TitleString = titleString;
                TraceString = traceString;
                ParameterName = parameterName;
                DataObj = dataObject;
                PropInfoArray = null;
                ParameterList = null;
                ArrayData = arrayData;
                ArrayDataType = arrayDataType;
                ArrayPropInfo = arrayPropInfo;
                IsArray = true;
                ArrayIsBoneWeights = false;
                ArrayIsRagdollBoneWeights = false;
                ArrayIsBoneIndexes = false;
                ArrayIsRagdollBoneIndexes = false;
                // Only Int16 arrays whose property has the bone-index role are flagged here,
                // becoming ragdoll bone indexes when the role carries the ragdoll flag. Weight
                // flags are left false by this constructor and come from
                // PropagateBoneFlagsDownwards.
                if (arrayDataType.Name == "Single" || arrayDataType.Name == "Int16")
                {
                    hkbRoleAttribute roleAttribute = hkAttributeCache.GetCustomAttribute(arrayPropInfo, typeof(hkbRoleAttribute)) as hkbRoleAttribute;

                    if (roleAttribute != null)
                    {
                        if (arrayDataType.Name == "Int16" && roleAttribute.m_role == hkbRoleAttribute.Role.ROLE_BONE_INDEX)
                        {
                            if ((roleAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_RAGDOLL) == 0)
                            {
                                ArrayIsBoneIndexes = true;
                            }
                            else
                            {
                                ArrayIsRagdollBoneIndexes = true;
                            }
                        }
                    }
                }

                SomeParentHasRagdollFlag = false;
            }

            // Return # of items to display, depending on whether or not it is an array.
            public int GetNumRowsShowing()
            {
                // Array levels show one row per list element; structure levels show one row per
                // iterator step recorded in the maps.
                if (IsArray)
                {
                    return ArrayData.Count;
                }
                return PropInfoIdxMap.Count;
            }


            /// <summary>
            /// For arrays every row shares the array's property, so attribute lookups for elements
            /// (roles, ranges, defaults) use the array property's attributes.
            /// </summary>
            public PropertyInfo GetPropInfo(int row)
            {
                if (IsArray)
                {
                    return ArrayPropInfo;
                }
                return PropInfoArray[PropInfoIdxMap[row]];
            }


            /// <summary>
            /// Valid only for structure levels; array levels have no ParameterList.
            /// </summary>
            public object GetParameterName(int row)
            {
                return ParameterList.Names[ParameterIdxMap[row]];
            }


            /// <summary>
            /// Maps a parameter name to its display row, or -1 if the name is unknown or that
            /// parameter is not shown. RecursivelyUpdate and PopulateGridPop use it to turn a
            /// stored path name back into a row.
            /// </summary>
            public int GetRowFromName(string name)
            {
                int idx = ParameterList.Names.IndexOf(name);

                if (idx >= 0)
                {
                    for (int i = 0; i < ParameterIdxMap.Count; i++)
                    {
                        if (ParameterIdxMap[i] == idx)
                        {
                            return i;
                        }
                    }
                }

                return -1;
            }


            /// <summary>
            /// Reads the parameter list, which SetValue always updates; DataObj is written directly
            /// only on immediate edits.
            /// </summary>
            public object GetParameterVal(int row)
            {
                return ParameterList.Values[ParameterIdxMap[row]];
            }


            public void SetParameterVal(int row, object val)
            {
                ParameterList.Values[ParameterIdxMap[row]] = val;
            }


            /// <summary>
            /// Uniform accessor used by SetValue and RowHasSameValues, so they need not care
            /// whether the level is an array or a structure.
            /// </summary>
            public object GetVal(int row)
            {
                if (IsArray)
                {
                    return ArrayData[row];
                }
                else
                {
                    return GetParameterVal(row);
                }
            }


            public void SetVal(int row, object val)
            {
                if (IsArray)
                {
                    ArrayData[row] = val;
                }
                else
                {
                    SetParameterVal(row, val);
                }
            }



        }


        /// <summary>
        /// One StackElement per selected node, at matching indexes, all describing the same path.
        /// Element 0 is StackTop and is what the grid shows. An entry becomes null when the path
        /// cannot be followed for that node (an index past the end), and later pushes and edits
        /// skip null entries.
        /// </summary>
        private List<StackElement> m_theStack = new List<StackElement>();



        /// <summary>
        /// While true, every value-change handler returns at once. It is set around population and
        /// around programmatic control updates so that setting a control's value neither creates
        /// undo entries nor writes back into the nodes.
        /// </summary>
        protected bool m_initializing;
        /// <summary>
        /// True while an undo collection opened by BeginSpin is pending; m_spinner is the control
        /// that opened it and the only one allowed to close it.
        /// </summary>
        protected bool m_collecting;
        protected hkSpinnerControl m_spinner;


        /// <summary>
        /// Skeleton and ragdoll bone lists loaded on demand by FetchBoneData and
        /// FetchRagdollBoneData, then read by array row labels, GetBoneName and the resize button.
        /// </summary>
        private hkBoneInfoConsolidator m_bones = new hkBoneInfoConsolidator();
        private hkBoneInfoConsolidator m_ragdollBones = new hkBoneInfoConsolidator();

        /// <summary>
        /// Per grid row, whether the bone-index editor in that row refers to ragdoll bones. Written
        /// by InitBoneIdx and InitRagdollBoneIdx through SetRowIsRagdoll and read by GetBoneName
        /// and the bone picker.
        /// </summary>
        private List<bool> m_rowIsRagdoll = new List<bool>();

        private Label label1;
        private ComboBox theComboBox;
        private hkDataGridView theGrid;
        private Label label2;
        private hkLabel editingTextBox;
        private Button showParentPropertiesButton;
        private Button addElementButton;
        private Button removeElementButton;
        private Panel panel4;
        private Button resizeButton;
        private DataGridViewTextBoxColumn PropertyColumn;
        private DataGridViewTextBoxColumn TypeColumn;
        private DataGridViewTextBoxColumn ValueTypeColumn;
        private DataGridViewTextBoxColumn ValueColumn;
        private Button moveUpButton;
        private Button moveDownButton;
        private Button loadVariablesButton;
        private Button loadEventsButton;
        private ToolTip theToolTip;
        private Button quaternionBitmapResourceButton;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Panel panel5;
        private Panel panel7;
        private Panel panel6;
        private IContainer components;

        /// <summary>
        /// Designer setup first, then selection, drag-drop and right-click handlers on the grid;
        /// AllowDrop lets generators or modifiers be dropped onto array levels.
        /// </summary>
        public hkCustomNodeEditorPanel()
        {
            InitializeComponent();
            theGrid.SelectionChanged += new System.EventHandler(theGrid_SelectionChanged);

            theGrid.AllowDrop = true;
            theGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.theGrid_DragOver);
            theGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.theGrid_DragDrop);

            theGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.theGrid_MouseDown);
        }

        public void SelectPropertyFromName(string propName)
        {
            theGrid.SelectProperty(propName);
        }

        /// <summary>
        /// A right-click on a cell shows that row's description; other buttons are left to the
        /// grid.
        /// </summary>
        private void theGrid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hitTestInfo = theGrid.HitTest(e.X, e.Y);

                MaybeDoToolTip(hitTestInfo.ColumnIndex, hitTestInfo.RowIndex);
            }
        }

        /// <summary>
        /// Only column 0 cells carry descriptions, set in FillGridWithStruct. The text is shown as
        /// a one-item context menu at the cursor, converted into the main form's client coordinates
        /// and moved 10 pixels up and left so the pointer sits over the menu. Returns true only
        /// when a menu was shown.
        /// </summary>
        private bool MaybeDoToolTip(int cellX, int cellY)
        {
            if (cellX == 0 && cellY >= 0 && cellY < theGrid.RowCount)
            {
                string toolTipText = theGrid[0, cellY].ToolTipText;
                if (toolTipText != null && toolTipText != "")
                {
                    ContextMenuStrip toolTipMenu = new ContextMenuStrip();
                    toolTipMenu.AutoSize = true;
                    toolTipMenu.ShowCheckMargin = false;
                    toolTipMenu.ShowImageMargin = false;

                    ToolStripMenuItem toolTipMenuItem = new ToolStripMenuItem();
                    toolTipMenuItem.Tag = null;
                    toolTipMenuItem.Name = toolTipText;
                    toolTipMenuItem.Text = toolTipText;

                    toolTipMenuItem.Width = 300;

                    toolTipMenu.Items.Add(toolTipMenuItem);

                    Form layoutForm = hkLayoutManager.CurrentLayout.GetMainForm();
                    Point pt = layoutForm.PointToClient(Cursor.Position);
                    pt.X -= 10;
                    pt.Y -= 10;
                    toolTipMenu.Show(layoutForm, pt);
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Drops all per-node navigation state.
        /// </summary>
        protected void ShuttingDown()
        {
            ClearTheStack();
        }


        /// <summary>
        /// Entry point when the selection changes. The list is copied (null means empty),
        /// navigation state is cleared, and only the grid is cleared when the first node is not a
        /// custom node. A multi-selection of mixed types shows one message row and a disabled type
        /// combo. Otherwise the type combo and grid are rebuilt from the saved position with
        /// m_initializing set.
        /// </summary>
        public void Populate(List<hkBaseNode> nodes)
        {
            m_nodes.Clear();

            if (nodes != null)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    m_nodes.Add(nodes[i]);
                }
            }

            ClearTheStack();

            hkICustomNode customNode = GetCustomNode();
            if (customNode == null)
            {
                theGrid.ClearAll();
                return;
            }

            if ( IsMultipleSelection() )
            {
                List<hkICustomNode> customNodes = GetCustomNodes();

                // Every node is compared with the first, and one differing type is enough to
                // refuse the whole selection.
                for (int i = 1; i < customNodes.Count; i++)
                {
                    if (customNodes[i].CustomNodeType != customNodes[0].CustomNodeType)
                    {
                        theComboBox.Items.Clear();
                        theComboBox.Enabled = false;
                        editingTextBox.Text = "";
                        theGrid.ClearAll();
                        theGrid.Rows.Add(1);
                        theGrid[0, 0].Value = "All objects must have the same type.";
                        return;
                    }
                }
            }

            m_initializing = true;

            PopulateTitleString();

            PopulateComboBox();


            PopulateFromStoredPosition();

            m_initializing = false;
        }

        private void PopulateTitleString()
        {
            GetCustomNode();
        }

        private static String CamelCaseToTitleString(String str)
        {
            // make first letter upper case
            str = str.Substring(0, 1).ToUpper() + str.Substring(1);
            return System.Text.RegularExpressions.Regex.Replace(str, "(\\B[A-Z])", " $1");
        }




        /// <summary>
        /// Lists the first node's possible types and selects its current one; when the current type
        /// is not in the list, no item is selected.
        /// </summary>
        private void PopulateComboBox()
        {
            hkICustomNode customNode = GetCustomNode();

            String ct = customNode.CustomNodeType;
            theComboBox.Enabled = true;
            theComboBox.Items.Clear();

            List<String> availableTypes = customNode.CustomNodePossibleTypes;

            for (int i = 0; i < availableTypes.Count; i++)
            {
                theComboBox.Items.Add(availableTypes[i]);
                if (availableTypes[i] == ct)
                {
                    theComboBox.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// SelectionChangeCommitted fires only for user choices. Because changing the type can
        /// delete dependent children, the user confirms first; on refusal the combo is put back to
        /// the node's current type under m_initializing and nothing else changes.
        /// </summary>
        private void theComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            DialogResult theResult = MessageBox.Show("Are you sure you want to change the Type?\nThis may cause dependent children to be deleted.", "Change Type",
                MessageBoxButtons.YesNo);

            if (theResult != DialogResult.Yes)
            {
                m_initializing = true;

                string ct = GetCustomNodeType();
                theComboBox.SelectedItem = ct;
                theComboBox.Update();

                theGrid.Focus();

                m_initializing = false;

                return;
            }

            theGrid.Focus();

            // SetCustomNodeType resets each node's saved position, so the refill below starts at
            // the top level of the new type.
            SetCustomNodeType(theComboBox.SelectedItem as string);

            PopulateFromStoredPosition();
        }

        /// <summary>
        /// Resolves the first selected node's owning file; the variable, event and child pickers
        /// list their items from this file.
        /// </summary>
        protected hkRefFile GetParentFile()
        {
            hkBaseNode baseNode = GetBaseNode();
            return baseNode.ParentFile.QuickDeref(0);
        }

        protected hkCustomParameterList GetMainParameterList()
        {
            hkICustomNode customNode = GetCustomNode();
            return customNode.CustomNodeParmList;
        }

        protected object GetMainCLI()
        {
            hkICustomNode customNode = GetCustomNode();
            return customNode.CustomNodeCLI;
        }

        protected List<string> GetAvailableTypes()
        {
            hkICustomNode customNode = GetCustomNode();
            return customNode.CustomNodePossibleTypes;
        }

        protected string GetCustomNodeType()
        {
            hkICustomNode customNode = GetCustomNode();
            return customNode.CustomNodeType;
        }

        protected string GetCustomNodeSuperType()
        {
            hkICustomNode customNode = GetCustomNode();
            return customNode.CustomNodeSuperType;
        }

        /// <summary>
        /// Pluralises the super type for undo labels, e.g. "Modifier" becomes "Modifiers" when
        /// several nodes are selected.
        /// </summary>
        protected string GetCustomNodeSuperTypeWithSuffix()
        {
            if (IsMultipleSelection())
            {
                return GetCustomNode().CustomNodeSuperType + "s";
            }
            else
            {
                return GetCustomNode().CustomNodeSuperType;
            }
        }

        protected static string Quote()
        {
            return "\"";
        }

        /// <summary>
        /// Applies the new type to every selected node inside one undo group and resets each saved
        /// position to the root. RebuildNode runs before the refill so the grid shows the rebuilt
        /// parameter lists.
        /// </summary>
        protected void SetCustomNodeType(string s)
        {
            string superType = GetCustomNodeSuperTypeWithSuffix();
            string type = GetCustomNodeType();

            hkUndoSystem.BeginGroup("Change Custom " + superType + " Type from " + Quote() + type + Quote() + " to " + Quote() + s + Quote());

            List<hkICustomNode> customNodes = GetCustomNodes();
            foreach (hkICustomNode customNode in customNodes)
            {
                customNode.CustomNodeType = s;
                customNode.LastVisitedPosition = "";    // return to top-level of inspector
            }

            RebuildNode();

            PopulateFromStoredPosition();

            hkUndoSystem.EndGroup("Change Custom " + superType + " Type from " + Quote() + type + Quote() + " to " + Quote() + s + Quote());
        }

        /// <summary>
        /// Pushes the current parameter-list constants into each node's CLI object; the Fixed
        /// branch of the mode combo calls it once a binding has been replaced by a plain value.
        /// </summary>
        protected void RebuildSetConstants()
        {
            List<hkICustomNode> customNodes = GetCustomNodes();
            foreach (hkICustomNode customNode in customNodes)
            {
                hkCustomNodeRebuildHelpers.SetConstants(customNode.CustomNodeParmList, customNode.CustomNodeCLI);
            }
        }

        /// <summary>
        /// Detaches each node's variable bindings. It is called before edits that replace refs or
        /// move, remove or resize array elements, and is followed by RebuildHookupVars or a
        /// rebuild.
        /// </summary>
        protected void RebuildUnhookVars()
        {
            List<hkICustomNode> customNodes = GetCustomNodes();
            foreach (hkICustomNode customNode in customNodes)
            {
                hkCustomNodeRebuildHelpers.HookupVars(customNode.CustomNodeParmList, customNode.CustomNodeCLI, false);
            }
        }

        /// <summary>
        /// For each node, parents are linked into its parameter list before its variables are
        /// hooked up again.
        /// </summary>
        protected void RebuildHookupVars()
        {
            List<hkICustomNode> customNodes = GetCustomNodes();
            foreach (hkICustomNode customNode in customNodes)
            {
                hkCustomNodeRebuildHelpers.LinkParents(customNode.CustomNodeParmList, customNode as hkBaseNode);
                hkCustomNodeRebuildHelpers.HookupVars(customNode.CustomNodeParmList, customNode.CustomNodeCLI, true);
            }
        }

        /// <summary>
        /// Marks each node's subgraph, icon and data dirty along with its top graph, asks the data
        /// store to fix graphs at the end of the undo block, then re-resolves the saved path into
        /// m_theStack. The grid itself is not refilled, so callers that need fresh rows call
        /// FillGrid afterwards.
        /// </summary>
        protected void RebuildNode()
        {
            List<hkBaseNode> baseNodes = GetBaseNodes();
            foreach (hkBaseNode baseNode in baseNodes)
            {
                hkDataStore.SetDirtyFlags(baseNode, hkDirtyFlags.SubGraph | hkDirtyFlags.Icon | hkDirtyFlags.Data);

                hkDataStore.MakeTopGraphDirty(baseNode);
            }
            hkDataStore.FixGraphsAtEndOfUndoBlock(null);
            UpdateFromStoredPosition();
        }



        // return string[] of what was stored between / and :
        private static String[] StoredPositionToStringArray(string pos)
        {
            // Splits a stored path on both separators, e.g. "m_eventSequencedData:0/m_events"
            // gives ["m_eventSequencedData", "0", "m_events"]; null or empty gives an empty array.
            // The separator kind is lost here and rebuilt later from whether a part starts with a
            // digit.
            if (pos == null || pos == "")
            {
                return (new String[] { });
            }
            return pos.Split(new char[] { '/', ':' });
        }

        /// <summary>
        /// Inverse of the split: each part after the first is joined with ':' when it starts with a
        /// digit and with '/' otherwise, so ["a", "0", "b"] becomes "a:0/b". Each part after the
        /// first must be non-empty, since its first character picks the separator.
        /// </summary>
        private static String StringArrayToStoredPosition(String[] stringArray)
        {
            if (stringArray == null || stringArray.Length == 0)
            {
                return "";
            }

            String pos = "";

            for (int i = 0; i < stringArray.Length; i++)
            {
                string s = stringArray[i];
                if (i == 0)
                {
                    pos += s;
                }
                else
                {
                    Char c = s[0];

                    if (Char.IsDigit(c))
                    {
                        pos += ":" + s;
                    }
                    else
                    {
                        pos += "/" + s;
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// Returns a copy without the last part; null or empty input is returned as it is.
        /// </summary>
        private static String[] PopFromStringArray(String[] stringArray)
        {
            if (stringArray == null || stringArray.Length == 0)
            {
                return stringArray;
            }
            String[] newStringArray = new String[stringArray.Length - 1];
            for (int i = 0; i < newStringArray.Length; i++)
            {
                newStringArray[i] = stringArray[i];
            }

            return newStringArray;
        }



        /// <summary>
        /// Removes the deepest step of a path, e.g. "a:0/b" becomes "a:0" and "a" becomes "".
        /// </summary>
        private static String PopFromString(string pos)
        {
            String[] stringArray = StoredPositionToStringArray(pos);
            stringArray = PopFromStringArray(stringArray);
            return StringArrayToStoredPosition(stringArray);
        }



        /// <summary>
        /// The first node's current level, which the grid displays and which GetValue, GetType and
        /// GetPropertyInfo read; null before any node has been populated.
        /// </summary>
        public StackElement StackTop
        {
            get { if (m_theStack.Count <= 0) { return null; } return m_theStack[0]; }
        }

        public void ClearTheStack()
        {
            m_theStack.Clear();
        }

        /// <summary>
        /// Zero when no level is loaded.
        /// </summary>
        public int NumRowsShowing
        {
            get { StackElement st = StackTop; return st == null ? 0 : st.GetNumRowsShowing(); }
        }


        /// <summary>
        /// Carries bone-related flags from a parent level to a newly entered one, and does nothing
        /// when an argument is missing or row is negative. The ragdoll flag is inherited if an
        /// ancestor had it or if the entered property's role has FLAG_RAGDOLL. Entering a field of
        /// an hkbBoneWeightArray marks the new level as bone weights. Under a ragdoll ancestor,
        /// bone index and weight arrays are then switched to their ragdoll variants, which changes
        /// both labels and which bone list is fetched.
        /// </summary>
        private void PropagateBoneFlagsDownwards(StackElement prevSel, int row, StackElement newSel)
        {
            if (prevSel != null && row >= 0 && newSel != null)
            {
                if (prevSel.SomeParentHasRagdollFlag)
                {
                    newSel.SomeParentHasRagdollFlag = true;
                }
                else
                {
                    hkbRoleAttribute roleAttribute;

                    System.Reflection.PropertyInfo propInfo = prevSel.GetPropInfo(row);
					roleAttribute = hkAttributeCache.GetCustomAttribute(propInfo, typeof(hkbRoleAttribute)) as hkbRoleAttribute;

                    if (roleAttribute != null && (roleAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_RAGDOLL) != 0)
                    {
                        newSel.SomeParentHasRagdollFlag = true;
                    }
                }

                if (prevSel.DataObj != null && prevSel.DataObj.GetType() == typeof(hkbBoneWeightArray))
                {
                    newSel.ArrayIsBoneWeights = true;
                }

                if (newSel.SomeParentHasRagdollFlag)
                {
                    if (newSel.ArrayIsBoneIndexes)
                    {
                        newSel.ArrayIsBoneIndexes = false;
                        newSel.ArrayIsRagdollBoneIndexes = true;
                    }
                    else if (newSel.ArrayIsBoneWeights)
                    {
                        newSel.ArrayIsBoneWeights = false;
                        newSel.ArrayIsRagdollBoneWeights = true;
                    }
                }
            }
        }



        /// <summary>
        /// Rebuilds the navigation state and then draws it; the usual refresh after anything that
        /// can change structure.
        /// </summary>
        private void PopulateFromStoredPosition()
        {
            UpdateFromStoredPosition();

            FillGrid();
        }

        /// <summary>
        /// Rebuilds m_theStack from scratch: each node gets a root element for its CLI object and
        /// parameter list, then the first node's saved path is replayed on every node. Using one
        /// path for all nodes keeps their elements at the same place. Without a CLI object on the
        /// first node the stack stays empty and FillGrid shows no rows.
        /// </summary>
        private void UpdateFromStoredPosition()
        {
            m_theStack.Clear();

            if (GetMainCLI() == null)
            {
                return;
            }

            int numNodes = GetNodeCount();

            String[] stringArray = StoredPositionToStringArray(GetCustomNode().LastVisitedPosition);

            for (int nodeIdx = 0; nodeIdx < numNodes; nodeIdx++)
            {
                hkICustomNode customNode = GetCustomNode(nodeIdx);

                // The slot is added first so m_theStack[nodeIdx] exists for RecursivelyUpdate,
                // which addresses the element by node index.
                m_theStack.Add(null);
                StackElement prevSel = m_theStack[nodeIdx];

                m_theStack[nodeIdx] = new StackElement("Top", "", "", customNode.CustomNodeCLI, customNode.CustomNodeParmList, customNode.CustomNodeCLI.GetType().GetProperties());

                PropagateBoneFlagsDownwards(prevSel, -1, m_theStack[nodeIdx]);

                RecursivelyUpdate(stringArray, 0, nodeIdx);
            }
        }



        /// <summary>
        /// Replays path parts from sidx onward on one node. A numeric part is used directly as a
        /// row index, while a name is looked up as a row of the current element. A name that is not
        /// found is skipped and the walk continues with the next part; an empty part ends it. A
        /// number that fails to parse leaves idx at 0.
        /// </summary>
        private void RecursivelyUpdate(String[] strings, int sidx, int nodeidx)
        {
            if (strings == null)
            {
                return;
            }
            if (sidx >= strings.Length)
            {
                return;
            }
            string s = strings[sidx];
            if (s == null || s == "")
            {
                return;
            }
            if (Char.IsDigit(s[0]))
            {
                int idx = 0;
                Int32.TryParse(s, out idx);
                PopulateGridPush(idx, nodeidx);
            }
            else
            {
                StackElement prevSel = m_theStack[nodeidx];
                if (prevSel != null)
                {
                    int idx = prevSel.GetRowFromName(s);
                    if (idx >= 0)
                    {
                        PopulateGridPush(idx, nodeidx);
                    }
                }
            }
            RecursivelyUpdate(strings, sidx + 1, nodeidx);
        }



        /// <summary>
        /// Goes up one level. The last part of the current trace is saved first, the saved path is
        /// shortened and the view rebuilt, then the cursor is placed on the row just left; e.g.
        /// leaving "a/m_events:2" selects row 2 of the events array, and leaving "a/m_events"
        /// selects the m_events row of a. At the root the path is already empty and nothing is
        /// rebuilt.
        /// </summary>
        private void PopulateGridPop()
        {
            hkICustomNode customNode = GetCustomNode();
            if (customNode == null)
            {
                return;
            }
            String s = null;
            if (StackTop != null)
            {
                string[] stringArray = StoredPositionToStringArray(StackTop.TraceString);
                if (stringArray != null && stringArray.Length > 0)
                {
                    s = stringArray[stringArray.Length - 1];
                }
            }
            if (customNode.LastVisitedPosition != null && customNode.LastVisitedPosition != "")
            {
                customNode.LastVisitedPosition = PopFromString(customNode.LastVisitedPosition);
                PopulateFromStoredPosition();
            }
            if (s != null)
            {
                int idx = -1;
                Char c = s[0];
                if (Char.IsDigit(c))
                {
                    idx = int.Parse(s);
                }
                else
                {
                    idx = StackTop.GetRowFromName(s);
                }
                if (idx != -1)
                {
                    theGrid.MoveToCell(0, idx, true);
                }
            }
        }

        /// <summary>
        /// Enters row idx on every selected node, then redraws; FillGrid also stores the new path
        /// on the first node.
        /// </summary>
        private void PopulateGridPush(int idx)
        {
            List<hkICustomNode> customNodes = GetCustomNodes();
            for (int i = 0; i < customNodes.Count; i++)
            {
                PopulateGridPush(idx, i);
            }

            FillGrid();
        }



        // Row is index to being pushed
        private void PopulateGridPush(int row, int nodeidx)
        {
            // Replaces this node's element with the child level at row. A row past the end nulls
            // the entry for this node only. At array levels only parameter-list elements are
            // entered, adding "[row]" to the title and ":row" to the trace. At structure levels a
            // parameter list becomes a structure level and an hkList becomes an array level,
            // adding "/name" to the trace and reflecting on the property's own type. Rows holding
            // plain values leave the element unchanged.
            StackElement prevSel = m_theStack[nodeidx];

            if (prevSel == null)
            {
                // Cached off to avoid crashing...  not ideal, but considered best as better than crashing.
                return;
            }

            if (prevSel.IsArray)
            {
                if (row >= prevSel.ArrayData.Count)
                {
                    // Cached off to avoid crashing...  not ideal, but considered best as better than crashing.
                    m_theStack[nodeidx] = null;
                    return;
                }

                // Check to see if the type is derivative from custom parameter list
                bool isCustomParameterList = (prevSel.ArrayData[row] is hkCustomParameterList);
                bool isArray = (prevSel.ArrayData[row] is hkList<object>);

                if (isCustomParameterList || isArray)
                {
                    string newTitleString = prevSel.TitleString + "[" + row.ToString() + "]";
                    string newTraceString = prevSel.TraceString + ":" + row.ToString();

                    if (isCustomParameterList)
                    {
                        StackElement ds = m_theStack[nodeidx];
                        m_theStack[nodeidx] = new StackElement(newTitleString, newTraceString, row.ToString(),
                                hkCustomParameterListIterator.GetArrayElement(prevSel.DataObj, row),
                                prevSel.ArrayData[row] as hkCustomParameterList, prevSel.ArrayDataType.GetProperties());
                        PropagateBoneFlagsDownwards(ds, row, m_theStack[nodeidx]);
                        return;
                    }
                }
            }
            else
            {
                if (row >= prevSel.GetNumRowsShowing())
                {
                    // Cached off to avoid crashing...  not ideal, but considered best as better than crashing.
                    m_theStack[nodeidx] = null;
                    return;
                }

                bool isCustomParameterList = (prevSel.GetParameterVal(row) is hkCustomParameterList);
                bool isArray = (prevSel.GetParameterVal(row) is hkList<object>);

                if (isCustomParameterList || isArray)
                {
                    PropertyInfo prop = prevSel.GetPropInfo(row);

                    string newTitleString = prevSel.TitleString + " --> " + prop.Name;
                    string newTraceString = null;
                    if (prevSel.TraceString == null || prevSel.TraceString == "")
                    {
                        newTraceString = prop.Name;
                    }
                    else
                    {
                        newTraceString = prevSel.TraceString + "/" + prop.Name;
                    }

                    if (isCustomParameterList)
                    {
                        StackElement ds = m_theStack[nodeidx];

                        m_theStack[nodeidx] = new StackElement(newTitleString, newTraceString, prop.Name,
                            prop.GetValue(prevSel.DataObj, null),
                            prevSel.GetParameterVal(row) as hkCustomParameterList, prop.PropertyType.GetProperties());

                        PropagateBoneFlagsDownwards(ds, row, m_theStack[nodeidx]);
                    }
                    else
                    {
                        StackElement ds = m_theStack[nodeidx];

                        m_theStack[nodeidx] = new StackElement(newTitleString, newTraceString, prop.Name,
                            prop.GetValue(prevSel.DataObj, null),
                            prevSel.GetParameterVal(row) as hkList<object>, hkCustomParameterListIterator.GetArrayElementType(prop.PropertyType), prevSel.GetPropInfo(row));

                        PropagateBoneFlagsDownwards(ds, row, m_theStack[nodeidx]);
                    }
                }
            }
        }


        /// <summary>
        /// Redraws everything from StackTop: titles and buttons first, then the rows through the
        /// array or structure filler. Saving StackTop's trace into LastVisitedPosition here is what
        /// lets the current level survive rebuilds and later calls to Populate.
        /// </summary>
        private void FillGrid()
        {
            updateTitleAndButtons();

            // clear the rows
            theGrid.ClearAll();

            // add the rows

            hkICustomNode customNode = GetCustomNode();
            if (customNode != null && StackTop != null)
            {
                if (StackTop.IsArray)
                {
                    FillGridWithArray();
                }
                else
                {
                    FillGridWithStruct();
                }
            }
            if (customNode != null && StackTop != null)
            {
                customNode.LastVisitedPosition = StackTop.TraceString;
            }

            updateUpDownButtons();
        }



        /// <summary>
        /// Loads the current character's skeleton into m_bones. Any exception discards partial data
        /// through Toss; the result is true only when Init reports success.
        /// </summary>
        private bool FetchBoneData()
        {
            try
            {
                hkCharacter theRootCharacter = hkDataStore.CurrentCharacter.QuickDeref(0);

                bool ok = m_bones.Init(theRootCharacter, false, true);
                if (ok)
                {
                    return true;
                }
            }
            catch
            {
                m_bones.Toss();
            }
            return false;
        }



        /// <summary>
        /// Same as FetchBoneData but for ragdoll bones into m_ragdollBones, with the second Init
        /// argument set to true.
        /// </summary>
        private bool FetchRagdollBoneData()
        {
            try
            {
                hkCharacter theRootCharacter = hkDataStore.CurrentCharacter.QuickDeref(0);

                bool ok = m_ragdollBones.Init(theRootCharacter, true, true);
                if (ok)
                {
                    return true;
                }
            }
            catch
            {
                m_ragdollBones.Toss();
            }
            return false;
        }



        // Is every grid entry the same type and value.  Can also just test the string values themselves
        private bool RowHasSameValues(int row, bool justCheckTypes)
        {
            // A single selection always matches.
            if (!IsMultipleSelection())
            {
                return true;
            }

            StackElement val = StackTop;
            if (val == null)
            {
                return false;
            }

            object obj = val.GetVal(row);

            // Nested lists and parameter lists are entered rather than edited in place, so they
            // never count as differing.
            if (obj is hkList<object> || obj is hkCustomParameterList)
            {
                return true;   // don't care about this row
            }

            // The first node's value decides the mode: a ref is compared by the owner of its first
            // target, a plain value with Equals.
            bool iscell = (obj is hkIRefBase);

            // Every other node's element, from index 1 on, is compared with StackTop; nodes whose
            // element is null or has too few rows are ignored.
            for (int nodeCount = GetNodeCount(), stackIdx = 1; stackIdx < nodeCount; stackIdx++)
            {
                StackElement sel = m_theStack[stackIdx];

                if (sel != null && row < sel.GetNumRowsShowing())
                {
                    object obj2 = sel.GetVal(row);

                    if (obj != null || obj2 != null)
                    {
                        // Null on one side only counts as different; both null counts as equal.
                        if ((obj == null && obj2 != null) || (obj != null && obj2 == null))
                        {
                            return false;
                        }

                        if (iscell)
                        {
                            // Type check: a ref on one node and a plain value on another is a
                            // mismatch.
                            if (justCheckTypes)
                            {
                                if (!(obj2 is hkIRefBase))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Value check: two refs match when both target the same owner
                                // object or both have no target, so two unbound refs compare
                                // equal.
                                if (obj2 is hkIRefBase)
                                {
                                    object owner1 = null;
                                    if ((obj as hkIRefBase).RefCount > 0)
                                    {
                                        owner1 = (obj as hkIRefBase).GetRef(0).OwnerObj;
                                    }

                                    object owner2 = null;
                                    if ((obj2 as hkIRefBase).RefCount > 0)
                                    {
                                        owner2 = (obj2 as hkIRefBase).GetRef(0).OwnerObj;
                                    }

                                    if (owner1 != owner2)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (justCheckTypes)
                            {
                                if (obj2 is hkIRefBase)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (!(obj2 is hkIRefBase))
                                {
                                    if (!obj.Equals(obj2))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Colours a control only in multi-selection, where column 2 holds the mode combo and
        /// column 3 the value editor; the first branch gives a tinted background, the second opaque
        /// white.
        /// </summary>
        private void MakeCellPink(int col, int row, bool pink)
        {
            if (!IsMultipleSelection())
            {
                return;
            }

            Control c = theGrid.GetControl(col, row);
            if (c != null)
            {
                if (pink)
                {
                    c.BackColor = Color.FromArgb(0xff, 0xff, 0xaf, 0xaf);
                }
                else
                {
                    c.BackColor = Color.FromArgb(0xff, 0xff, 0xff, 0xff);
                }
            }
        }


        /// <summary>
        /// Column 3 is marked when values differ; column 2, present only when a mode combo was
        /// added, is marked when nodes disagree on fixed versus bound.
        /// </summary>
        private void MakeRowPinkOrWhite(int row)
        {
            if (!IsMultipleSelection())
            {
                return;
            }

            if (!RowHasSameValues(row, false))
            {
                MakeCellPink(3, row, true);
            }
            else
            {
                MakeCellPink(3, row, false);
            }

            if (theGrid.GetControl(2, row) != null)  // no value checker box in many cases
            {
                if (!RowHasSameValues(row, true))
                {
                    MakeCellPink(2, row, true);
                }
                else
                {
                    MakeCellPink(2, row, false);
                }
            }
        }


        /// <summary>
        /// Draws one row per element of StackTop's array. Bone data is fetched first so weight rows
        /// can be labelled "i  -  boneName". All four grid cells are read-only text; the control
        /// that the Init helpers place over column 3 does the editing. Every cell's Tag is its row
        /// so handlers can find it.
        /// </summary>
        private void FillGridWithArray()
        {
            hkList<object> theData = StackTop.ArrayData;

            Type theDataType = StackTop.ArrayDataType;

            PropertyInfo thePropInfo = StackTop.ArrayPropInfo;

            if (StackTop.ArrayIsBoneWeights || StackTop.ArrayIsBoneIndexes)
            {
                FetchBoneData();
            }
            else if (StackTop.ArrayIsRagdollBoneWeights || StackTop.ArrayIsRagdollBoneIndexes)
            {
                FetchRagdollBoneData();
            }


            for (int i = 0; i < theData.Count; i++)
            {
                theGrid.Rows.Add(1);

                if (StackTop.ArrayIsBoneWeights)
                {
                    // A missing or empty bone list gives plain indexes. With 3 bones and 5 weights,
                    // rows 0 to 2 show bone names and rows 3 and 4 are marked unused.
                    if ( m_bones.RawList == null || m_bones.RawList.Count == 0)
                    {
                        theGrid[0, i].Value = i.ToString();
                    }
                    else if ( i < m_bones.RawList.Count )
                    {
                        theGrid[0, i].Value = i.ToString() + "  -  " + m_bones.RawList[i].Name;
                    }
                    else
                    {
                        theGrid[0, i].Value = i.ToString() + "  -  " + "(---unused---)";
                    }

                    theGrid[0, i].Tag = i;
                }
                else if (StackTop.ArrayIsRagdollBoneWeights)
                {
                    if (m_ragdollBones.RawList == null || m_ragdollBones.RawList.Count == 0)
                    {
                        theGrid[0, i].Value = i.ToString();
                    }
                    else if (i < m_ragdollBones.RawList.Count)
                    {
                        theGrid[0, i].Value = i.ToString() + "  -  " + m_ragdollBones.RawList[i].Name;
                    }
                    else
                    {
                        theGrid[0, i].Value = i.ToString() + "  -  " + "(---unused---)";
                    }

                    theGrid[0, i].Tag = i;
                }
                else
                {
                    theGrid[0, i].Value = i.ToString();
                    theGrid[0, i].Tag = i;
                }


                theGrid[1, i].Value = hkCustomParameterListIterator.GetFormattedTypeString(theDataType, thePropInfo);
                theGrid[1, i].Tag = i;

                // Ragdoll index arrays are shown and edited as ragdoll bone indexes whatever the
                // reflected item type says.
                if (StackTop.ArrayIsRagdollBoneIndexes)
                {
                    theGrid[1, i].Value = "Ragdoll Bone Index";
                }

                // Column 2 shows the text Fixed; InitSimpleNumeric places a mode combo over it
                // when bindings are allowed.
                theGrid[2, i].Value = "Fixed";
                theGrid[2, i].Tag = i;

                theGrid[0, i].ReadOnly = true;
                theGrid[1, i].ReadOnly = true;
                theGrid[2, i].ReadOnly = true;
                theGrid[3, i].ReadOnly = true;
                object obj = theData[i];

                hkCustomParameterListIterator.ItemTypeEnum itemType = hkCustomParameterListIterator.GetItemTypeEnum(theDataType, thePropInfo);

                if (StackTop.ArrayIsRagdollBoneIndexes)
                {
                    itemType = hkCustomParameterListIterator.ItemTypeEnum.Item_ragdollboneidx;
                }

                // Floats, bools and both kinds of bone index go through InitSimpleNumeric, which
                // picks the actual control from the value and attributes.
                switch (itemType)
                {
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_float:
                        {
                            InitSimpleNumeric(i, obj, theDataType, thePropInfo);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_string:
                        {
                            InitString(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_bool:
                        {
                            InitSimpleNumeric(i, obj, theDataType, thePropInfo);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_enum:
                        {
                            InitEnum(i, obj, theDataType);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_flags:
                        {
                            InitFlags(i, obj, theDataType);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_event:
                        {
                            InitEvent(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_eventpayload:
                        {
                            InitEventPayload(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_boneidx:
                        {
                            InitSimpleNumeric(i, obj, theDataType, thePropInfo);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_ragdollboneidx:
                        {
                            InitSimpleNumeric(i, obj, theDataType, thePropInfo);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_variableidx:
                        {
                            InitVariableIdx(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_attributeidx:
                        {
                            InitAttributeIdx(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_objpointer:
                        {
                            InitObjectPtr(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_childgenerator:
                        {
                            InitChildGeneratorNode(i, obj);
                        }
                        break;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_childmodifier:
                        {
                            InitChildModifierNode(i, obj);
                        }
                        break;
                    // Nested structures and lists get only a hint; double-clicking the row reaches
                    // PopulateGridPush.
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_customparam:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_list:
                        {
                            theGrid[3, i].Value = "Double-Click to Edit";
                            theGrid[3, i].Tag = i;
                        }
                        break;
                }

                MakeRowPinkOrWhite(i);
            }
        }



        /// <summary>
        /// Walks the same iterator as the StackElement constructor, so grid row j equals map row j.
        /// Each row gets a label (the UI attribute's label or the property name, plus a marker for
        /// output roles), a description tooltip, a type string and a column 3 editor.
        /// </summary>
        private void FillGridWithStruct()
        {
            hkCustomParameterList tp = StackTop.ParameterList;
            object theDataObj = StackTop.DataObj;

            bool fetchedBones = false;
            bool fetchedRagdoll = false;

            int j = 0;

            hkCustomParameterListIterator iter = new hkCustomParameterListIterator(theDataObj, tp, true);

            while (iter.Next())
            {
                {
                    theGrid.Rows.Add(1);

                    hkUiAttribute uiAttribute = hkAttributeCache.GetCustomAttribute(iter.Prop, typeof(hkUiAttribute)) as hkUiAttribute;

                    string label = "";
                    if (uiAttribute != null && uiAttribute.m_label != null)
                    {
                        label = uiAttribute.m_label;
                    }
                    else
                    {
                        label = iter.Prop.Name;
                    }

                    theGrid[0, j].Value = label;
                    theGrid[0, j].Tag = j;

					hkbRoleAttribute theAttribute = hkAttributeCache.GetCustomAttribute(iter.Prop, typeof(hkbRoleAttribute)) as hkbRoleAttribute;

					if (theAttribute != null && (theAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_OUTPUT) != 0)
					{
						theGrid[0, j].Value = label + "  <==OUTPUT==>";
					}

                    // This tooltip text is what MaybeDoToolTip shows on right-click; rows without
                    // a description get a fixed placeholder.
                    hkDescriptionAttribute theDescriptionAttribute = hkAttributeCache.GetCustomAttribute(iter.Prop, typeof(hkDescriptionAttribute)) as hkDescriptionAttribute;
                    if (theDescriptionAttribute != null && theDescriptionAttribute.m_string != null)
                    {
                        theGrid[0, j].ToolTipText = theDescriptionAttribute.m_string;
                    }
                    else
                    {
                        theGrid[0, j].ToolTipText = "No description given.";
                    }


                    theGrid[1, j].Value = hkCustomParameterListIterator.GetFormattedTypeString(iter.Prop.PropertyType, iter.Prop);
                    theGrid[1, j].Tag = j;

                    theGrid[2, j].Value = "Fixed";
                    theGrid[2, j].Tag = j;

                    theGrid[0, j].ReadOnly = true;
                    theGrid[1, j].ReadOnly = true;
                    theGrid[2, j].ReadOnly = true;
                    theGrid[3, j].ReadOnly = true;

                    object val = iter.ParamList.Values[iter.ParamListIdx];

                    PropertyInfo propInfo = iter.Prop;

                    // Bone lists are fetched the first time a bone index row appears in this
                    // redraw, and again on later rows only if the earlier fetch failed.
                    if (iter.ItemType == hkCustomParameterListIterator.ItemTypeEnum.Item_boneidx)
                    {
                        if (!fetchedBones)
                        {
                            fetchedBones = FetchBoneData();
                        }
                    }
                    else if (iter.ItemType == hkCustomParameterListIterator.ItemTypeEnum.Item_ragdollboneidx)
                    {
                        if (!fetchedRagdoll)
                        {
                            fetchedRagdoll = FetchRagdollBoneData();
                        }
                    }

                    switch (iter.ItemType)
                    {
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_float:
                            {
                                InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_string:
                            {
                                InitString(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_bool:
                            {
                                InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_enum:
                            {
                                InitEnum(j, val, propInfo.PropertyType);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_flags:
                            {
                                InitFlags(j, val, propInfo.PropertyType);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_event:
                            {
                                InitEvent(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_eventpayload:
                            {
                                InitEventPayload(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_boneidx:
                            {
                                InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_ragdollboneidx:
                            {
                                InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_variableidx:
                            {
                                InitVariableIdx(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_attributeidx:
                            {
                                InitAttributeIdx(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_objpointer:
                            {
                                InitObjectPtr(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_childgenerator:
                            {
                                InitChildGeneratorNode(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_childmodifier:
                            {
                                InitChildModifierNode(j, val);
                            }
                            break;
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_customparam:
                        case hkCustomParameterListIterator.ItemTypeEnum.Item_list:
                            {
                                theGrid[3, j].Value = "Double-Click to Edit";
                                theGrid[3, j].Tag = j;

                                // Bone index and weight arrays and quaternion or vector proxies
                                // are structures in the parameter list, but they also get a mode
                                // combo so they can be bound to a variable or character property;
                                // the proxies also get an editor button.
                                if (iter.Prop.PropertyType == typeof(hkbBoneIndexArray) || iter.Prop.PropertyType == typeof(hkbBoneWeightArray))
                                {
                                    InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                                }

                                if (iter.Prop.PropertyType == typeof(hkQuaternionProxy))
                                {
                                    InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                                }
                                else if (iter.Prop.PropertyType == typeof(hkVector4Proxy))
                                {
                                    InitSimpleNumeric(j, val, propInfo.PropertyType, propInfo);
                                }
                            }
                            break;
                    }

                    // Output-role rows with a plain value get no editor: the control is hidden and
                    // the cell greyed with n/a. Output rows holding a ref keep their editor and
                    // get the mismatch colouring like any other row.
                    if (theAttribute != null && (theAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_OUTPUT) != 0 && !(val is hkIRefBase))
                    {
                        theGrid.HideControl(3, j, true);
                        theGrid[3, j].Value = "n/a";
                        theGrid[3, j].Style.BackColor = Color.FromArgb(0xf5, 0xf5, 0xf5);

                    }
                    else
                    {
                        MakeRowPinkOrWhite(j);
                    }

                    j++;
                }
            }
        }

        /// <summary>
        /// Adds a small flat button, docked to the right of the value cell, that borrows the hidden
        /// designer button's image; its click opens the quaternion or vector editor for this row.
        /// </summary>
        private void InitQuatOrVecEditor(int y, object val, bool isQuat)
        {
            Button theButton = new Button();
            theButton.Width = 25;
            theButton.Height = 25;
            theButton.Image = quaternionBitmapResourceButton.Image;

            theButton.FlatStyle = FlatStyle.Flat;
            theButton.FlatAppearance.BorderSize = 0;

            theButton.BackColor = Color.White;
            theButton.UseVisualStyleBackColor = false;

            theButton.Tag = y;
            theGrid.AddControl(theButton, 3, y);
            theGrid.EnableDock(theButton, DockStyle.Right);

            if (isQuat)
            {
                theButton.Click += new EventHandler(this.quaternionButton_Click);
            }
            else
            {
                theButton.Click += new EventHandler(this.vector4Button_Click);
            }
        }

        private void quaternionButton_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            int row = getIntTag(button);
            doQuatOrVecPopup(row, true);
        }

        private void vector4Button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            int row = getIntTag(button);
            doQuatOrVecPopup(row, false);
        }

        private bool rowIsQuat(int row)
        {
            hkCustomParameterList cpl = GetValue(row) as hkCustomParameterList;
            if (cpl != null)
            {
                if (cpl.Names.Contains("m_vec"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the quaternion or vector4 editor for the row's parameter list. The leaf path of
        /// the x, y, z and w fields is built first: with trace "m_settings" and row "m_rotation" it
        /// is "m_settings/m_rotation/" ("m_settings/m_rotation/m_vec/" for quaternions); at an
        /// array level the row index follows ':'.
        /// </summary>
        private void doQuatOrVecPopup(int row, bool isQuat)
        {
            hkCustomParameterList cpl = GetValue(row) as hkCustomParameterList;
            if (cpl != null)
            {
                // find the title string
                string traceString = StackTop.TraceString;
                if (traceString != null && traceString != "")
                {
                    if (StackTop.IsArray)
                    {
                        traceString += ":" + row + "/";
                    }
                    else
                    {
                        traceString += "/" + StackTop.GetParameterName(row) + "/";
                    }
                }
                else
                {
                    traceString = "" + StackTop.GetParameterName(row) + "/";
                }

                if (isQuat)
                {
                    traceString += "m_vec/";
                }

                string name = "";
                string uppername = "";
                if (isQuat)
                {
                    name = "quaternion";
                    uppername = "Quaternion";
                }
                else
                {
                    name = "vector4";
                    uppername = "Vector4";
                }



                // iterate through all the nodes for x, y, and z, and get the stuff

                object ox = null;
                object oy = null;
                object oz = null;
                object ow = null;
                List<hkICustomNode> customNodes = GetCustomNodes();
                // Nodes are visited last to first, so after the loop ox to ow hold the first
                // node's components, which seed the editor. Any node whose four components include
                // a binding or a non-float value stops the edit with a message.
                for (int nodeIdx = customNodes.Count - 1; nodeIdx >= 0; nodeIdx--)
                {
                    bool okx = false;
                    bool oky = false;
                    bool okz = false;
                    bool okw = false;

                    ox = hkCustomNodeUtils.GetValue(customNodes[nodeIdx], traceString + "x", ref okx);
                    oy = hkCustomNodeUtils.GetValue(customNodes[nodeIdx], traceString + "y", ref oky);
                    oz = hkCustomNodeUtils.GetValue(customNodes[nodeIdx], traceString + "z", ref okz);
                    ow = hkCustomNodeUtils.GetValue(customNodes[nodeIdx], traceString + "w", ref okw);

                    if (okx)
                    {
                        if (oky)
                        {
                            if (okz)
                            {
                                if (okw)
                                {
                                    if (ox is hkIRefBase || oy is hkIRefBase || oz is hkIRefBase || ow is hkIRefBase)
                                    {
                                        MessageBox.Show("A variable is assigned to one of the properties of the " + name + ".\n" +
                                                        "To edit the " + name + ", please first remove the variable assignments.",
                                                        uppername + " Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        return;
                                    }

                                    if (!(ox is float) || !(oy is float) || !(oz is float) || !(ow is float))
                                    {
                                        MessageBox.Show("The " + name + " contains values other than 32-bit floats." +
                                                        "To edit the " + name + ", you must first correct this problem.",
                                                        uppername + " Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }



                // The editor opens only when the first node's four components are all floats.
                if (ox is float && oy is float && oz is float && ow is float)
                {
                    float x = (float)ox;
                    float y = (float)oy;
                    float z = (float)oz;
                    float w = (float)ow;

                    double[] results = isQuat ? (hkQuaternionEditorForm.RunQuaternionEditor(x, y, z, w)) :
                        (hkVector4EditorForm.RunVector4Editor(x, y, z, w));

                    // Only a four-value result is applied, inside one undo group.
                    if (results.Length == 4)
                    {
                        hkUndoSystem.BeginGroup("Modify " + uppername + " in Custom Node");

                        // Each node that has an x field gets all four leaves set. At a structure
                        // level the same values are also written into the runtime object's
                        // property; at an array level RebuildNode runs once after the loop
                        // instead.
                        for (int nodeIdx = 0; nodeIdx < customNodes.Count; nodeIdx++)
                        {
                            bool okx = false;
                            hkCustomNodeUtils.GetValue(customNodes[nodeIdx], traceString + "x", ref okx);
                            if (okx)
                            {
                                bool innerOk = false;
                                innerOk |= hkCustomNodeUtils.SetLeafValue(customNodes[nodeIdx], traceString + "x", (float)results[0]);
                                innerOk |= hkCustomNodeUtils.SetLeafValue(customNodes[nodeIdx], traceString + "y", (float)results[1]);
                                innerOk |= hkCustomNodeUtils.SetLeafValue(customNodes[nodeIdx], traceString + "z", (float)results[2]);
                                innerOk |= hkCustomNodeUtils.SetLeafValue(customNodes[nodeIdx], traceString + "w", (float)results[3]);
                                if (!StackTop.IsArray)
                                {
                                    StackElement prevSel = m_theStack[nodeIdx];

                                    object rawCustomData = prevSel.DataObj; // e.g., simpleWalkAdditive raw cont data
                                    PropertyInfo propInfo = prevSel.GetPropInfo(row);


                                    object prop = hkRefUtils.GetProp(rawCustomData, propInfo.Name);

                                    hkRefUtils.SetProp(prop, "x", (float)results[0]);
                                    hkRefUtils.SetProp(prop, "y", (float)results[1]);
                                    hkRefUtils.SetProp(prop, "z", (float)results[2]);
                                    hkRefUtils.SetProp(prop, "w", (float)results[3]);
                                }
                            }
                        }

                        if (StackTop.IsArray)
                        {
                            RebuildNode();
                        }

                        // Notifies listeners through the message pump that the data change has
                        // ended.
                        hkMessagePump.Send(null, "FrameworkDataChangeEnd", null, null, null);


                        hkUndoSystem.EndGroup("Modify " + uppername + " in Custom Node");
                    }
                }
            }
        }





        /// <summary>
        /// Drops are accepted only at array levels whose element type is hkbGenerator, hkbModifier
        /// or a direct subclass of hkbModifier, and only when the data store finds a suitable
        /// dragged generator or modifier for this node. Otherwise Effect is left as it is and no
        /// drop is offered.
        /// </summary>
        private void theGrid_DragOver(Object sender, DragEventArgs e)
        {
            StackElement selection = StackTop;

            if (selection != null && selection.IsArray)
            {
                bool expectGenerator = (selection.ArrayDataType.Name == "hkbGenerator");

                bool expectModifier = (selection.ArrayDataType.Name == "hkbModifier" || selection.ArrayDataType.BaseType.Name == "hkbModifier");

                if (expectModifier || expectGenerator)
                {
                    hkBaseNode iOwnThisNode = GetBaseNode();

                    hkBaseNode baseNode = hkDataStore.GetFilteredDraggedObject(e, expectModifier ? typeof(hkIModifierCLI) : typeof(hkIGeneratorCLI), iOwnThisNode, true, false);

                    if (baseNode != null)
                    {
                        e.Effect = e.AllowedEffect;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the dropped node to the array on every selected node that is at an array level:
        /// each gets a new ref owned by that node and targeting the dropped node. Everything runs
        /// in one undo group, followed by a rebuild and a redraw.
        /// </summary>
        private void theGrid_DragDrop(Object sender, DragEventArgs e)
        {
            StackElement selection = StackTop;

            if (selection != null && selection.IsArray)
            {
                bool expectGenerator = (selection.ArrayDataType.Name == "hkbGenerator");

                bool expectModifier = (selection.ArrayDataType.Name == "hkbModifier" || selection.ArrayDataType.BaseType.Name == "hkbModifier");

                if (expectModifier || expectGenerator)
                {
                    hkBaseNode iOwnThisNode = GetBaseNode();

                    hkBaseNode baseNode = hkDataStore.GetFilteredDraggedObject(e, expectModifier ? typeof(hkIModifierCLI) : typeof(hkIGeneratorCLI), iOwnThisNode, true, false);

                    if (baseNode != null)
                    {
                        string undoString = "Append Existing " + (expectModifier ? "Modifier" : "Generator") + " to Array in Custom Node";

                        hkUndoSystem.BeginGroup(undoString);

                        for (int i = 0; i < m_theStack.Count; i++)
                        {
                            StackElement element = m_theStack[i];

                            if (element != null && element.ArrayData != null)
                            {
                                hkRefMaker<hkBaseNode> newRef = new hkRefMaker<hkBaseNode>();
                                element.ArrayData.Add(newRef);
                                newRef.SetOwner(GetCustomNode(i));
                                newRef.AddRef(baseNode.ParentNodes);
                            }
                        }

                        RebuildNode();

                        hkUndoSystem.EndGroup(undoString);

                        FillGrid();
                    }
                }
            }
        }



        /// <summary>
        /// Builds the mode combo in column 2 and the editor in column 3 for values that may be
        /// fixed or bound. Fixed is always the first item. Variable is left out for bone-index
        /// roles, FLAG_NOT_VARIABLE properties and when the first node is an event payload;
        /// Character is left out for FLAG_NOT_CHARACTER_PROPERTY. The initial item follows the
        /// stored value: a variable ref, a character property ref or a plain value.
        /// </summary>
        private void InitSimpleNumeric(int y, object val, System.Type theDataType, PropertyInfo piForAttribs)
        {
            bool isRefObject = false;
            bool isCharacterPropertyRefObject = false;
            bool yesMakeBone = false;
            bool yesMakeRagdollBone = false;

            if (val is hkRefMaker<hkFloatVariable>)
            {
                isRefObject = true;
            }

            if (val is hkRefMaker<hkCharacterProperty>)
            {
                isCharacterPropertyRefObject = true;
            }


            bool showVariableRadioButton = true;

            hkbRoleAttribute theAttribute = hkAttributeCache.GetCustomAttribute(piForAttribs, typeof(hkbRoleAttribute)) as hkbRoleAttribute;

            if (theAttribute != null)
            {
                if (theAttribute.m_role == hkbRoleAttribute.Role.ROLE_BONE_INDEX)
                {
                    showVariableRadioButton = false;
                }

                if ((theAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_NOT_VARIABLE) != 0)
                {
                    // Not a variable: cannot be a reference, we suppress the radio buttons.
                    showVariableRadioButton = false;
                }
            }

            {
                hkICustomNode customNode = GetCustomNode();
                if (customNode != null && customNode.CustomNodeCLI is hkbEventPayload)
                {
                    showVariableRadioButton = false;
                }
            }


            // Int16 bone-index roles get a bone picker instead of a spinner; it uses ragdoll bones
            // when the property has FLAG_RAGDOLL or the surrounding array was marked as ragdoll
            // indexes.
            if (theAttribute != null && theDataType == typeof(Int16) && theAttribute.m_role == hkbRoleAttribute.Role.ROLE_BONE_INDEX)
            {
                bool isRagdollBone = ((theAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_RAGDOLL) != 0);

                if (isRagdollBone)
                {
                    yesMakeRagdollBone = true;
                }
                else if (StackTop.ArrayIsRagdollBoneIndexes)
                {
                    yesMakeRagdollBone = true;
                }
                else
                {
                    yesMakeBone = true;
                }
            }


            bool showCharacterPropertyRadioButton = true;

            if (theAttribute != null && (theAttribute.m_flags & hkbRoleAttribute.FlagBits.FLAG_NOT_CHARACTER_PROPERTY) != 0)
            {
                showCharacterPropertyRadioButton = false;
            }



            // With neither binding allowed no combo is created and the row can only hold a fixed
            // value.
            bool showRadioButtons = showVariableRadioButton || showCharacterPropertyRadioButton;


            if (showRadioButtons)
            {
                ComboBox constVar = new ComboBox();
                constVar.DropDownStyle = ComboBoxStyle.DropDownList;

                constVar.Items.Add("Fixed");

                if (showVariableRadioButton)
                {
                    constVar.Items.Add("Variable");
                }

                if (showCharacterPropertyRadioButton)
                {
                    constVar.Items.Add("Character");
                }

                constVar.Capture = false;

                constVar.SelectedItem = isRefObject ? "Variable" : (isCharacterPropertyRefObject ? "Character" : "Fixed");

                constVar.SelectedIndexChanged += new System.EventHandler(valOrVarCombo_SelectedIndexChanged);
                constVar.SelectionChangeCommitted += new System.EventHandler(valOrVarCombo_SelectionChangeCommitted);
                constVar.Tag = y;
                theGrid.AddControl(constVar, 2, y);
            }


            // Editor choice in priority order: existing bindings first, then a bool checkbox,
            // nothing for bone index and weight arrays (they are entered by double-click), bone
            // pickers, quaternion and vector buttons, and a numeric spinner for everything else.
            if (isRefObject)
            {
                InitSimpleNumericAsVariableReference(y, val, theDataType, piForAttribs);
            }
            else if (isCharacterPropertyRefObject)
            {
                InitSimpleNumericAsCharacterPropertyReference(y, val, theDataType, piForAttribs);
            }
            else if (theDataType.Name == "Boolean")
            {
                InitBoolean(y, val);
            }
            else if (theDataType == typeof(hkbBoneIndexArray))
            {
            }
            else if (theDataType == typeof(hkbBoneWeightArray))
            {
            }
            else if (yesMakeBone)
            {
                InitBoneIdx(y, val);
            }
            else if (yesMakeRagdollBone)
            {
                InitRagdollBoneIdx(y, val);
            }
            else if (theDataType.Name == "hkQuaternionProxy")
            {
                InitQuatOrVecEditor(y, val, true);
            }
            else if (theDataType.Name == "hkVector4Proxy")
            {
                InitQuatOrVecEditor(y, val, false);
            }
            else
            {
                InitSimpleNumericAsNumber(y, val, theDataType, piForAttribs);
            }
        }


        private void valOrVarCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Switches a row between fixed, variable and character property. The current mode is read
        /// from the stored value rather than from the combo, so choosing the mode the row already
        /// has does nothing. Choosing a binding opens a selector; if that returns false, the combo
        /// is put back to the current mode under m_initializing.
        /// </summary>
        private void valOrVarCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }


            ComboBox theCombo = sender as ComboBox;

            hkBaseNode baseNode = GetBaseNode();

            int idx = getIntTag(theCombo);

            object currVarVal = GetValue(idx);

            string currModeString = "";

            if (currVarVal is hkRefMaker<hkFloatVariable>)
            {
                currModeString = "Variable";
            }
            else if (currVarVal is hkRefMaker<hkCharacterProperty>)
            {
                currModeString = "Character";
            }
            else
            {
                currModeString = "Fixed";
            }


            if ((string)theCombo.SelectedItem == "Variable")
            {
                if (currModeString != "Variable")
                {
                    // variable mode, and the actual value wasn't set to variable mode, so we need to pick...
                    bool ok = PickVariable(baseNode, idx);
                    if (!ok)
                    {
                        // Couldn't pick the variable, reset to the current value
                        m_initializing = true;
                        theCombo.SelectedItem = currModeString;
                        m_initializing = false;
                        return;
                    }
                }
                else
                {
                    // refmode, and the actual val was already set to refmode
                    return;
                }
            }
            else if ((string)theCombo.SelectedItem == "Character")
            {
                if (currModeString != "Character")
                {
                    // character mode, and the actual value wasn't set to character mode, so we need to pick...
                    bool ok = PickCharacterProperty(baseNode, idx);
                    if (!ok)
                    {
                        // Couldn't pick the character property, reset to the current value
                        m_initializing = true;
                        theCombo.SelectedItem = currModeString;
                        m_initializing = false;
                        return;
                    }
                }
                else
                {
                    // refmode, and the actual val was already set to refmode
                    return;
                }
            }
            else if ((string)theCombo.SelectedItem == "Fixed")
            {
                if (currModeString != "Fixed")
                {
                    // it wasn't in fixed mode, so we need to change it.  In this case, we just
                    // set it to float or int 0, or bool false, and we're done
                    hkUndoSystem.BeginGroup("Changing Custom Node Parameter from Variable to Fixed Type");

                    // Bindings are detached and the old ref cleared before the value is replaced.
                    RebuildUnhookVars();

                    hkIRefBase oldRef = GetValue(idx) as hkIRefBase;

                    oldRef.ClearRefs();

                    Type t = GetType(idx);

                    PropertyInfo pi = GetPropertyInfo(idx);

                    // Quaternion and vector proxies become null and need a rebuild; other types
                    // get a fresh default object from CreateHighLevelObjectOfType. force is true
                    // in both cases because SetValue otherwise skips a change from a ref to a
                    // plain value.
                    if (t == typeof(hkQuaternionProxy) || t == typeof(hkVector4Proxy))
                    {
                        // Make the value be null
                        SetValue(idx, null, false, true);
                        RebuildNode();
                    }
                    else
                    {
                        object newObj = hkCustomParameterListIterator.CreateHighLevelObjectOfType(t, pi);
                        if (newObj == null)
                        {
                            throw new Exception("Unable to create desired object type for Custom Node.");
                        }
                        SetValue(idx, newObj, false, true);

                        MakeRowPinkOrWhite(idx);
                    }

                    // Constants are pushed into the runtime objects once the ref is gone, then the
                    // grid is redrawn so the row gets its fixed-value editor.
                    RebuildSetConstants();

                    FillGrid();


                    hkUndoSystem.EndGroup("Changing Custom Node Parameter from Variable to Fixed Type");
                }
            }
        }



        /// <summary>
        /// Maps a CLR type name to the variable type used to filter variables and preset new ones.
        /// Unlisted types, such as a reference-type property, fall back to VARIABLE_TYPE_POINTER.
        /// </summary>
        private hkVariableTypeEnum GetVarTypeFromRawType(Type t)
        {
            switch (t.Name)
            {
                case "Int32":
                    return hkVariableTypeEnum.VARIABLE_TYPE_INT32;

                case "Int16":
                    return hkVariableTypeEnum.VARIABLE_TYPE_INT16;

                case "SByte":
                    return hkVariableTypeEnum.VARIABLE_TYPE_INT8;

                case "UInt32":
                    return hkVariableTypeEnum.VARIABLE_TYPE_UINT32;

                case "UInt16":
                    return hkVariableTypeEnum.VARIABLE_TYPE_UINT16;

                case "Byte":
                    return hkVariableTypeEnum.VARIABLE_TYPE_UINT8;

                case "Single":
                    return hkVariableTypeEnum.VARIABLE_TYPE_REAL;

                case "Boolean":
                    return hkVariableTypeEnum.VARIABLE_TYPE_BOOL;

                case "hkQuaternionProxy":
                    return hkVariableTypeEnum.VARIABLE_TYPE_QUATERNION;

                case "hkVector4Proxy":
                    return hkVariableTypeEnum.VARIABLE_TYPE_VECTOR4;
            }
            return hkVariableTypeEnum.VARIABLE_TYPE_POINTER;
        }



        /// <summary>
        /// Keeps only hkFloatVariable items of exactly the row's variable type, walking backwards
        /// so RemoveAt does not skip the next item. Returns false and leaves the list untouched
        /// when either argument is null.
        /// </summary>
        private bool FilterVariableList(List<hkIRefFileItem> list, Type t)
        {
            if (list == null || t == null)
            {
                return false;
            }

            hkVariableTypeEnum dt = GetVarTypeFromRawType(t);

            for (int i = list.Count - 1; i >= 0; i--)
            {
                hkFloatVariable v = list[i] as hkFloatVariable;

                if (v == null || v.VariableType != dt)
                {
                    list.RemoveAt(i);
                }
            }

            return true;
        }




        /// <summary>
        /// Lets the user choose a variable of the row's type from the node's file, sorted and
        /// pre-filtered, with the form's NewVarSubType set to that type. On OK with a selection one
        /// undo group unhooks bindings, stores a new ref with force so a plain value can become a
        /// ref, rehooks, and redraws. Returns false on cancel or an empty selection, which makes
        /// the caller reset the combo.
        /// </summary>
        private bool PickVariable(hkBaseNode n, int row)
        {
            hkRefFile file = n.ParentFile.QuickDeref(0);

            hkSelectObjectsForm form = new hkSelectObjectsForm("Select Variable", false, false, true, hkClassEnum.hkbVariableDescription, file);
            form.NewVarSubType = GetVarTypeFromRawType(GetType(row));


            List<hkIRefFileItem> items = file.EnumItems(typeof(hkFloatVariable), "", 1, -1);

            FilterVariableList(items, GetType(row));


            items.Sort(new hkIRefFileItemComparer());

            hkSelectObjectsForm.AppendList(form.TargetList, items);

            DialogResult dr = form.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (form.NewSelectionTargets.Count > 0 && form.NewSelectionTargets[0] != null)
                {
                    hkUndoSystem.BeginGroup("Change Custom Node Parameter to Variable");

                    hkFloatVariable newVar = form.NewSelectionTargets[0].OwnerObj as hkFloatVariable;

                    RebuildUnhookVars();

                    // Quaternion and vector4 variables replace the whole component list, so refs
                    // nested inside it are cleared first; a rebuild follows for the same two
                    // types.
                    if (newVar.VariableType == hkVariableTypeEnum.VARIABLE_TYPE_QUATERNION || newVar.VariableType == hkVariableTypeEnum.VARIABLE_TYPE_VECTOR4)
                    {
                        object c = GetValue(row);
                        if (c as hkCustomParameterList != null)
                        {
                            hkCustomParameterListIterator.ClearRefsOnNestedRefMakers(c as hkCustomParameterList);
                        }
                    }

                    hkRefMaker<hkFloatVariable> newRef = new hkRefMaker<hkFloatVariable>();

                    newRef.AddRef(newVar.ParentNodes);

                    SetValue(row, newRef, false, true);

                    MakeRowPinkOrWhite(row);

                    RebuildHookupVars();

                    if (newVar.VariableType == hkVariableTypeEnum.VARIABLE_TYPE_QUATERNION ||
                        newVar.VariableType == hkVariableTypeEnum.VARIABLE_TYPE_VECTOR4)
                    {
                        RebuildNode();
                    }

                    FillGrid();

                    hkUndoSystem.EndGroup("Change Custom Node Parameter to Variable");

                    form.Dispose();
                    return true;
                }
            }
            form.Dispose();
            return false;
        }


        /// <summary>
        /// Counterpart of GetVarTypeFromRawType for character properties. Int16 is split by role:
        /// bone-index properties map to the bone or ragdoll bone index type, other Int16 properties
        /// to INT16. Null maps to REAL and unlisted names to MODEL.
        /// </summary>
        private hkCharacterPropertyTypeEnum GetCharPropTypeFromRawType(Type t, PropertyInfo pi)
        {
            if (t == null)
            {
                return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_REAL;
            }

            switch (t.Name)
            {
                case "Int32":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_INT32;

                case "Int16":
                    if (pi != null)
                    {
                        hkbRoleAttribute role = hkAttributeCache.GetCustomAttribute(pi, typeof(hkbRoleAttribute)) as hkbRoleAttribute;
                        if (role != null && role.m_role == hkbRoleAttribute.Role.ROLE_BONE_INDEX)
                        {
                            if ((role.m_flags & hkbRoleAttribute.FlagBits.FLAG_RAGDOLL) != 0)
                            {
                                return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_RAGDOLL_BONEINDEX;
                            }
                            return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_BONEINDEX;
                        }
                    }
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_INT16;

                case "SByte":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_INT8;

                case "Single":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_REAL;

                case "Boolean":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_BOOL;

                case "hkbBoneIndexArray":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_BONE_INDEX_ARRAY;

                case "hkbBoneWeightArray":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_BONE_WEIGHT_ARRAY;

                case "hkQuaternionProxy":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_QUATERNION;

                case "hkVector4Proxy":
                    return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_VECTOR4;
            }
            return hkCharacterPropertyTypeEnum.VARIABLE_TYPE_MODEL;
        }



        /// <summary>
        /// Same backward filtering as FilterVariableList, comparing each character property's
        /// PropType with the row's type.
        /// </summary>
        private bool FilterCharPropList(List<hkIRefFileItem> list, Type t, PropertyInfo pi)
        {
            if (list == null || t == null)
            {
                return false;
            }

            hkCharacterPropertyTypeEnum dt = GetCharPropTypeFromRawType(t, pi);

            for (int i = list.Count - 1; i >= 0; i--)
            {
                hkCharacterProperty v = list[i] as hkCharacterProperty;

                if (v == null || v.TheProp.PropType != dt)
                {
                    list.RemoveAt(i);
                }
            }

            return true;
        }


        /// <summary>
        /// Counterpart of PickVariable for character properties, with two differences: the undo
        /// group is opened before the dialog and closed even on cancel, and nested refs are cleared
        /// for any parameter-list value, with a rebuild only when some were actually removed.
        /// </summary>
        private bool PickCharacterProperty(hkBaseNode n, int row)
        {
            hkUndoSystem.BeginGroup("Changing Custom Node Parameter to Character Property");

            hkRefFile file = n.ParentFile.QuickDeref(0);

            hkSelectObjectsForm form = new hkSelectObjectsForm("Select Character Property", false, false, true, hkClassEnum.hkbCharacterPropertyDescription, file);

            form.NewCharPropSubType = GetCharPropTypeFromRawType(GetType(row), GetPropertyInfo(row));


            List<hkIRefFileItem> items = file.EnumItems(typeof(hkCharacterProperty), "", 1, -1);
            FilterCharPropList(items, GetType(row), GetPropertyInfo(row));
            items.Sort(new hkIRefFileItemComparer());

            hkSelectObjectsForm.AppendList(form.TargetList, items);

            bool ret = false;

            DialogResult dr = form.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (form.NewSelectionTargets.Count > 0 && form.NewSelectionTargets[0] != null)
                {
                    hkCharacterProperty newVar = form.NewSelectionTargets[0].OwnerObj as hkCharacterProperty;


                    RebuildUnhookVars();


                    bool clearedNestedRefs = false;

                    object c = GetValue(row);
                    if (c as hkCustomParameterList != null)
                    {
                        List<DictionaryEntry> dels = hkCustomParameterListIterator.ClearRefsOnNestedRefMakers(c as hkCustomParameterList);
                        clearedNestedRefs = (dels.Count > 0);
                    }



                    hkRefMaker<hkCharacterProperty> newRef = new hkRefMaker<hkCharacterProperty>();

                    newRef.AddRef(newVar.ParentNodes);

                    SetValue(row, newRef, false, true);

                    MakeRowPinkOrWhite(row);


                    RebuildHookupVars();

                    if (clearedNestedRefs)
                    {
                        RebuildNode();
                    }

                    FillGrid();

                    ret = true;
                }
            }

            hkUndoSystem.EndGroup("Changing Custom Node Parameter to Character Property");

            form.Dispose();
            return ret;
        }

        /// <summary>
        /// Places a variable selector bound to the existing ref in column 3, with its list filtered
        /// to the row's type and new variables preset to that type. Values that are not variable
        /// refs get no control.
        /// </summary>
        private void InitSimpleNumericAsVariableReference(int y, object val, Type theDataType, PropertyInfo piForAttribs)
        {
            hkRefMaker<hkFloatVariable> variableRef = val as hkRefMaker<hkFloatVariable>;
            if (variableRef != null)
            {
                hkObjectEllipsis veFV = new hkObjectEllipsis(variableRef, -1, "Assign Variable to Custom Node", typeof(hkFloatVariable),
                null, GetParentFile(), hkClassEnum.hkbVariableDescription, false, true, "Select Variable");
                veFV.ListFilterCallback += new hkObjectEllipsis.Callback2(this.variable_ellipsis_ListFilterCallback);
                veFV.DataChangeCallback += new hkObjectEllipsis.Callback(this.variable_ellipsis_DataChangeCallback);
                veFV.NewVarSubType = GetVarTypeFromRawType(theDataType);
                veFV.Tag = y;
                theGrid.AddControl(veFV, 3, y);
                return;
            }
        }

        /// <summary>
        /// The row comes from the selector's Tag, so filtering uses the type of the row it sits in.
        /// </summary>
        private void variable_ellipsis_ListFilterCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx, List<hkIRefFileItem> items)
        {
            int row = getIntTag(ell);
            Type t = GetType(row);
            FilterVariableList(items, t);
        }

        /// <summary>
        /// The picked ref is stored without force, which is accepted because the row already holds
        /// a ref of the same kind; a rebuild then applies it.
        /// </summary>
        private void variable_ellipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }




        /// <summary>
        /// Same as the variable selector, for character property bindings with the character
        /// property subtype derived from type and role.
        /// </summary>
        private void InitSimpleNumericAsCharacterPropertyReference(int y, object val, Type theDataType, PropertyInfo piForAttribs)
        {
            hkRefMaker<hkCharacterProperty> characterPropertyRef = val as hkRefMaker<hkCharacterProperty>;
            if (characterPropertyRef != null)
            {
                hkObjectEllipsis veCP = new hkObjectEllipsis(characterPropertyRef, -1, "Assign Character Property to Custom Node", typeof(hkCharacterProperty),
                null, GetParentFile(), hkClassEnum.hkbCharacterPropertyDescription, false, true, "Select Character Property");
                veCP.ListFilterCallback += new hkObjectEllipsis.Callback2(this.charprop_ellipsis_ListFilterCallback);

                veCP.DataChangeCallback += new hkObjectEllipsis.Callback(this.charprop_ellipsis_DataChangeCallback);
                veCP.NewCharPropSubType = GetCharPropTypeFromRawType(theDataType, piForAttribs);
                veCP.Tag = y;
                theGrid.AddControl(veCP, 3, y);
                return;
            }
        }


        private void charprop_ellipsis_ListFilterCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx, List<hkIRefFileItem> items)
        {
            int row = getIntTag(ell);
            Type t = GetType(row);
			PropertyInfo pi = GetPropertyInfo(row);
            FilterCharPropList(items, t, pi);
        }

        private void charprop_ellipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }






        /// <summary>
        /// Creates a spinner initialised per CLR type: integers with no decimals and their type's
        /// minimum and maximum as the last two arguments, floats with 3 decimals and limits of
        /// -99999 to 99999, bools as 0 or 1. Range attributes then override the limits and a
        /// default attribute sets the spinner's default value. A type not listed gets a spinner
        /// without Init.
        /// </summary>
        private void InitSimpleNumericAsNumber(int y, object val, Type theDataType, PropertyInfo piForAttribs)
        {
            hkSpinnerControl spin = new hkSpinnerControl();
            string valString = val.ToString();
            // A NaN float is shown as 0; the stored value changes only if the user edits it.
            if (valString == "NaN")
            {
                valString = "0";
            }
            switch (theDataType.Name)
            {
                case "Int32":
                    spin.Init(decimal.Parse(valString), 0, -100, 100, Int32.MinValue, Int32.MaxValue);
                    break;
                case "Int16":
                    spin.Init(decimal.Parse(valString), 0, -100, 100, Int16.MinValue, Int16.MaxValue);
                    break;
                case "SByte":
                    spin.Init(decimal.Parse(valString), 0, -100, 100, SByte.MinValue, SByte.MaxValue);
                    break;
                case "UInt32":
                    spin.Init(decimal.Parse(valString), 0, 0, 100, UInt32.MinValue, UInt32.MaxValue);
                    break;
                case "UInt16":
                    spin.Init(decimal.Parse(valString), 0, 0, 100, UInt16.MinValue, UInt16.MaxValue);
                    break;
                case "Byte":
                    spin.Init(decimal.Parse(valString), 0, 0, 100, Byte.MinValue, Byte.MaxValue);
                    break;
                case "Single":
                    spin.Init(float.Parse(valString), 3, 0.0f, 1, -99999.0f, 99999.0f);
                    break;
                case "Boolean":
                    spin.Init(bool.Parse(valString) == false ? 0.0 : 1.0, 0, 0.0, 1.0, 0.0, 1.0);
                    break;
                default:
                    break;
            }

            switch (theDataType.Name)
            {
                case "Int32":
                case "Int16":
                case "SByte":
                case "UInt32":
                case "UInt16":
                case "Byte":
                    {
                        hkRangeInt32Attribute theAttribute = hkAttributeCache.GetCustomAttribute(piForAttribs, typeof(hkRangeInt32Attribute)) as hkRangeInt32Attribute;
                        if (theAttribute != null)
                        {
                            spin.SetRanges((decimal)theAttribute.m_softmin, (decimal)theAttribute.m_softmax, (decimal)theAttribute.m_absmin, (decimal)theAttribute.m_absmax, true);
                        }
                    }
                    break;
                case "Single":
                    {
                        hkRangeRealAttribute theAttribute = hkAttributeCache.GetCustomAttribute(piForAttribs, typeof(hkRangeRealAttribute)) as hkRangeRealAttribute;
                        if (theAttribute != null)
                        {
                            spin.SetRanges(theAttribute.m_softmin, theAttribute.m_softmax, theAttribute.m_absmin, theAttribute.m_absmax, true);
                        }
                    }
                    break;
                default:
                    break;
            }


            {
                // Defaults are unboxed per type, so the attribute's boxed value must have exactly
                // the property's type; e.g. an Int16 property needs a boxed Int16.
                hkDefaultAttribute theAttribute = hkAttributeCache.GetCustomAttribute(piForAttribs, typeof(hkDefaultAttribute)) as hkDefaultAttribute;
                if (theAttribute != null && theAttribute.m_value != null)
                {
                    switch (theDataType.Name)
                    {
                        case "Int32":
                            spin.DefaultValue = (int)theAttribute.m_value;
                            break;
                        case "Int16":
                            spin.DefaultValue = (Int16)theAttribute.m_value;
                            break;
                        case "SByte":
                            spin.DefaultValue = (SByte)theAttribute.m_value;
                            break;
                        case "UInt32":
                            spin.DefaultValue = (UInt32)theAttribute.m_value;
                            break;
                        case "UInt16":
                            spin.DefaultValue = (UInt16)theAttribute.m_value;
                            break;
                        case "Byte":
                            spin.DefaultValue = (Byte)theAttribute.m_value;
                            break;
                        case "Single":
                            spin.DefaultValue = (decimal)(float)theAttribute.m_value;
                            break;
                        case "Boolean":
                            spin.DefaultValue = (bool)theAttribute.m_value == false ? 0 : 1;
                            break;
                        default:
                            break;
                    }
                }
            }

            spin.ValueChanged += new System.EventHandler(spin_ValueChanged);
            spin.Tag = y;
            theGrid.AddControl(spin, 3, y);
        }


        /// <summary>
        /// Writes the spinner value back with the row's CLR type, and immediately into the runtime
        /// object as well, so no rebuild is needed. BeginSpin and EndSpin merge all changes of one
        /// spin gesture into a single undo entry.
        /// </summary>
        private void spin_ValueChanged(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            hkSpinnerControl spin = sender as hkSpinnerControl;

            BeginSpin(spin);

            int row = getIntTag(spin);

            switch (GetType(row).Name)
            {
                case "Int32":
                    SetValue(row, (Int32)spin.Value, true, false);
                    break;
                case "Int16":
                    SetValue(row, (Int16)spin.Value, true, false);
                    break;
                case "SByte":
                    SetValue(row, (SByte)spin.Value, true, false);
                    break;
                case "UInt32":
                    SetValue(row, (UInt32)spin.Value, true, false);
                    break;
                case "UInt16":
                    SetValue(row, (UInt16)spin.Value, true, false);
                    break;
                case "Byte":
                    SetValue(row, (Byte)spin.Value, true, false);
                    break;
                case "Single":
                    SetValue(row, (float)spin.Value, true, false);
                    break;
                case "Boolean":
                    SetValue(row, (spin.Value == 0 ? false : true), true, false);
                    break;
                default:
                    break;
            }


            EndSpin(spin);
        }

        /// <summary>
        /// Opens an undo collection only if none is open, remembering which spinner opened it.
        /// </summary>
        private void BeginSpin(hkSpinnerControl spinner)
        {
            if (!m_collecting)
            {
                hkUndoSystem.BeginCollecting("Custom Node Numeric Value Changed");
                m_collecting = true;
                m_spinner = spinner;
            }
        }

        /// <summary>
        /// Closes the collection only when called for the spinner that opened it once that spinner
        /// has stopped spinning; value changes made while it spins keep adding to the same entry.
        /// </summary>
        protected void EndSpin(hkSpinnerControl spinner)
        {
            if (m_collecting)
            {
                if (spinner == m_spinner && !spinner.Spinning)
                {
                    hkUndoSystem.EndCollecting();
                    m_collecting = false;
                    m_spinner = null;
                }
            }
        }


        /// <summary>
        /// Text box with an ellipsis button for the full editor. Multi-line strings show a
        /// shortened first line with a marker and are read-only, so the marker text is not saved as
        /// the value.
        /// </summary>
        private void InitString(int y, object val)
        {
            hkEditableEllipsisTextBox ee = new hkEditableEllipsisTextBox();
            ee.ChildButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.text_button_MouseClick);

            ee.ChildTextBox.Text = getDisplayString(val as string);
            ee.ChildTextBox.ReadOnly = isMultilineString(val as string);

            ee.ChildTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_KeyPress);
            ee.ChildTextBox.Leave += new System.EventHandler(this.text_Leave);
            ee.ChildTextBox.LostFocus += new System.EventHandler(this.text_LostFocus);
            ee.ChildTextBox.GotFocus += new System.EventHandler(this.text_GotFocus);

            ee.ChildTextBox.Multiline = false;
            ee.ChildTextBox.ReadOnly = isMultilineString(val as string);

            ee.Tag = y;
            ee.ChildButton.Tag = y;
            ee.ChildTextBox.Tag = y;
            theGrid.AddControl(ee, 3, y);

        }

        private static bool isMultilineString(string str)
        {
            if (str == null)
            {
                return false;
            }
            if (str.Contains("\r") || str.Contains("\n"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Single-line strings pass through and null gives "". A multi-line string is cut at 30
        /// characters or at its first line break, whichever comes first, and the marker is
        /// appended, e.g. "first\nsecond" becomes "first .....&lt;multi-line&gt;".
        /// </summary>
        private static string getDisplayString(string str)
        {
            if (str == null)
            {
                return "";
            }
            if (isMultilineString(str))
            {
                int maxDisplayLength = 30;
                int firstNewLineIdx = str.IndexOfAny(new Char[] { '\r', '\n' });
                int toIdx = Math.Min(maxDisplayLength, firstNewLineIdx);
                str = str.Substring(0, toIdx);
                str = str + " .....<multi-line>";
                return str;
            }

            return str;
        }


        /// <summary>
        /// Opens the full text editor. On OK with changed text, the value is set in an undo group
        /// and the row's box is updated under m_initializing so the focus handlers do not save the
        /// shortened display.
        /// </summary>
        private void text_button_MouseClick(object sender, EventArgs e)
        {
            int row = getIntTag(sender as Control);

            string cur = GetValue(row) as string;

            hkTextEditor the_dlg = new hkTextEditor(false);
            the_dlg.Title = "Edit String";
            the_dlg.TextBoxText = cur == null ? "" : cur;

            DialogResult dr = the_dlg.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (cur != the_dlg.TextBoxText)
                {
                    hkUndoSystem.BeginGroup("String Value on Custom Node Changed");

                    SetValue(row, the_dlg.TextBoxText, true, false);

                    hkUndoSystem.EndGroup("String Value on Custom Node Changed");

                    m_initializing = true;

                    hkEditableEllipsisTextBox ee = theGrid.GetControl(3, row) as hkEditableEllipsisTextBox;

                    if (ee != null)
                    {
                        ee.ChildTextBox.Text = getDisplayString(the_dlg.TextBoxText);
                        ee.ChildTextBox.ReadOnly = isMultilineString(the_dlg.TextBoxText);
                    }

                    m_initializing = false;
                }
            }
        }

        private void text_GotFocus(object sender, System.EventArgs e)
        {
            (sender as Control).Focus();
        }


        /// <summary>
        /// Enter, Leave and LostFocus all commit through stringChange; repeated commits of the same
        /// text are ignored there.
        /// </summary>
        private void text_LostFocus(object sender, System.EventArgs e)
        {
            stringChange(sender);
        }


        private void text_Leave(object sender, System.EventArgs e)
        {
            stringChange(sender);
        }


        private void text_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                stringChange(sender);
            }
        }


        /// <summary>
        /// Commits a typed string to all nodes. The shortened multi-line display is ignored, and
        /// unchanged text makes no undo entry. The value is stored without immediate write-through
        /// and applied by RebuildNode.
        /// </summary>
        private void stringChange(Object sender)
        {
            if (m_initializing)
            {
                return;
            }

            TextBox tb = sender as TextBox;

            if (tb.Text.EndsWith(" .....<multi-line>"))
            {
                return;
            }

            int row = getIntTag(tb);

            string cur = GetValue(row) as string;

            if (cur == tb.Text)
            {
                return;
            }


            hkUndoSystem.BeginGroup("String Value on Custom Node Changed");

            SetValue(row, tb.Text, false, false);

            RebuildNode();

            hkUndoSystem.EndGroup("String Value on Custom Node Changed");
        }


        /// <summary>
        /// The stored value's string form is parsed, so it has to read as True or False.
        /// </summary>
        private void InitBoolean(int y, object val)
        {
            CheckBox c = new CheckBox();

            c.CheckAlign = ContentAlignment.MiddleCenter;
            c.Checked = bool.Parse(val.ToString());
            c.CheckedChanged += new EventHandler(checkbox_CheckedChanged);


            c.Tag = y;
            theGrid.AddControl(c, 3, y);
        }

        /// <summary>
        /// Writes the checkbox state through immediately, in its own undo group.
        /// </summary>
        private void checkbox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            CheckBox cb = sender as CheckBox;

            int row = getIntTag(cb);


            hkUndoSystem.BeginGroup("Boolean Value on Custom Node Changed");

            SetValue(row, cb.Checked, true, false);

            hkUndoSystem.EndGroup("Boolean Value on Custom Node Changed");
        }

        /// <summary>
        /// Drop-down of the enum's names, as wide as the longest one, with the item matching the
        /// value's ToString selected; a value matching no name leaves nothing selected.
        /// </summary>
        private void InitEnum(int y, object val, Type t)
        {
            string[] enumNames = Enum.GetNames(t);

            ComboBox theCombo = new ComboBox();
            theCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            theCombo.DropDownWidth = GuessNecessaryWidthToDisplay(enumNames);

            for (int i = 0; i < enumNames.Length; i++)
            {
                theCombo.Items.Add(enumNames[i]);

                if (enumNames[i] == val.ToString())
                {
                    theCombo.SelectedIndex = i;
                }
            }


            theCombo.SelectedIndexChanged += new System.EventHandler(enumCombo_SelectedIndexChanged);
            theCombo.SelectionChangeCommitted += new System.EventHandler(enumCombo_SelectionChangeCommitted);
            theCombo.Tag = y;
            theGrid.AddControl(theCombo, 3, y);
        }


        /// <summary>
        /// Saves on SelectedIndexChanged, storing the chosen name as a string and writing it
        /// through immediately.
        /// </summary>
        private void enumCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            ComboBox theCombo = sender as ComboBox;

            int row = getIntTag(theCombo);

            hkUndoSystem.BeginGroup("Enum Value on Custom Node Changed");

            SetValue(row, theCombo.SelectedItem.ToString(), true, false);

            hkUndoSystem.EndGroup("Enum Value on Custom Node Changed");
        }


        private void enumCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
        }




        /// <summary>
        /// Flags are shown as a clickable label: the value's comma-separated names are shortened by
        /// getFlagDisplayRow, and the tooltip lists them one per line. A click opens a checkable
        /// menu.
        /// </summary>
        private void InitFlags(int y, object val, Type t)
        {
            string[] names = Enum.GetNames(t);

            Label tb = new Label();
            tb.Text = (val == null ? "" : getFlagDisplayRow(splitFlagString(val.ToString())));

            theToolTip.SetToolTip(tb, "Checked:\n" + tb.Text.Replace(", ", "\n"));

            tb.BackColor = SystemColors.Window;
            tb.MouseClick += new MouseEventHandler(this.flagsTextBox_MouseClick);
            tb.AutoEllipsis = true;
            tb.Cursor = Cursors.Hand;
            tb.Tag = y;
            tb.TextAlign = ContentAlignment.MiddleLeft;
            theGrid.AddControl(tb, 3, y);
        }


        /// <summary>
        /// Splits "A, B" into trimmed parts; null gives null.
        /// </summary>
        private string[] splitFlagString(string s)
        {
            string[] sa = null;
            if (s != null)
            {
                sa = s.Split(new char[] { ',' });
                for (int i = 0; i < sa.Length; i++)
                {
                    sa[i] = sa[i].Trim();
                }
            }
            return sa;
        }


        /// <summary>
        /// Strips the prefix shared by all names to save width, e.g. ["FLAG_A", "FLAG_B"] share
        /// "FLAG_" and become "...A, ...B". A name no longer than the shared part is shown whole,
        /// and a single name is returned unchanged.
        /// </summary>
        private string getFlagDisplayRow(string[] names)
        {
            if (names == null || names.Length == 0)
            {
                return "";
            }

            if (names.Length == 1)
            {
                return names[0];
            }


            bool foundMismatch = false;
            int foundCommonLength = 0;
            char currentFirstChar = ' ';

            // Grows the shared length one character at a time until some name runs out or a
            // character differs from the first name's.
            while (!foundMismatch)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    string s = names[i];

                    if (foundCommonLength + 1 > s.Length)
                    {
                        foundMismatch = true;
                        break;
                    }

                    if (i == 0)
                    {
                        currentFirstChar = s[foundCommonLength];
                    }
                    else
                    {
                        if (s[foundCommonLength] != currentFirstChar)
                        {
                            foundMismatch = true;
                            break;
                        }
                    }
                }
                if (!foundMismatch)
                {
                    foundCommonLength++;
                }
            }


            string ret = "";
            for (int i = 0; i < names.Length; i++)
            {
                if (ret != "")
                {
                    ret += ", ";
                }
                if (foundCommonLength + 1 > names[i].Length)
                {
                    ret += names[i];
                }
                else
                {
                    ret += "..." + names[i].Substring(foundCommonLength);
                }

            }

            return ret;
        }







        /// <summary>
        /// Builds a menu with one checkable item per enum name, ticking the names present in the
        /// stored value. The menu's Tag is the row and each item's Tag is the menu, so the
        /// CheckedChanged handler can find the row.
        /// </summary>
        private void flagsTextBox_MouseClick(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            Label theTextBox = sender as Label;

            int row = getIntTag(theTextBox);
            string val = GetValue(row) as string;
            string[] valSplit = splitFlagString(val);

            PropertyInfo pi = GetPropertyInfo(row);

            string[] names = Enum.GetNames(pi.PropertyType);



            ContextMenuStrip flagsMenu = new ContextMenuStrip();
            flagsMenu.Tag = row;



            flagsMenu.Width = GuessNecessaryWidthToDisplay(names);

            // Add an item for each enum name
            for (int i = 0; i < names.Length; i++)
            {
                // Add the item to the context menu strip
                ToolStripMenuItem toolStripItem = new ToolStripMenuItem();
                toolStripItem.Tag = flagsMenu;
                toolStripItem.Name = names[i];
                toolStripItem.Text = names[i];

                foreach (string s in valSplit)
                {
                    if (s == names[i])
                    {
                        toolStripItem.Checked = true;
                    }
                }

                toolStripItem.CheckOnClick = true;
                toolStripItem.CheckedChanged += new EventHandler(this.flagsContextMenuItem_CheckedChanged);

                flagsMenu.Items.Add(toolStripItem);
            }

            // Show the menu
            flagsMenu.Show(theTextBox, new System.Drawing.Point(0, 0));
        }


        /// <summary>
        /// Rebuilds the flag value from every ticked item in menu order. An empty set falls back to
        /// the first enum name, and Enum.Parse followed by ToString puts the text into the enum's
        /// own formatting before it is written through immediately.
        /// </summary>
        private void flagsContextMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (m_initializing)
            {
                return;
            }

            ToolStripMenuItem theFlag = sender as ToolStripMenuItem;

            ContextMenuStrip theMenuStrip = theFlag.Tag as ContextMenuStrip;

            int row = getIntTag(theMenuStrip);



            PropertyInfo pi = GetPropertyInfo(row);

            string[] names = Enum.GetNames(pi.PropertyType);

            string outputFlagString = "";
            for (int i = 0; i < names.Length; i++)
            {
                ToolStripMenuItem toolStrip = theMenuStrip.Items[i] as ToolStripMenuItem;

                if (toolStrip.Checked)
                {
                    if (outputFlagString != "")
                    {
                        outputFlagString += ", ";
                    }
                    outputFlagString += toolStrip.Text;
                }
            }


            // Ticking a name whose value is zero replaces the whole set with just that name.
            if ((int)Enum.Parse(pi.PropertyType, theFlag.Text) == 0)
            {
                outputFlagString = theFlag.Text;
            }


            object v = outputFlagString != "" ? Enum.Parse(pi.PropertyType, outputFlagString) : Enum.Parse(pi.PropertyType, names[0]);

            outputFlagString = v.ToString();

            hkUndoSystem.BeginGroup("Flags Value on Custom Node Changed");

            SetValue(row, outputFlagString, true, false);

            hkUndoSystem.EndGroup("Flags Value on Custom Node Changed");

            // Only the label and its tooltip are refreshed; the grid is not redrawn.
            Label theLabel = theGrid.GetControl(3, row) as Label;
            theLabel.Text = getFlagDisplayRow(splitFlagString(outputFlagString));

            theToolTip.SetToolTip(theLabel, "Checked:\n" + theLabel.Text.Replace(", ", "\n"));
            theLabel.Update();
        }


        /// <summary>
        /// Event selector bound to the current event ref; a change is stored and applied by a
        /// rebuild.
        /// </summary>
        private void InitEvent(int y, object val)
        {
            hkObjectEllipsis eeEv = new hkObjectEllipsis(val as hkIRefBase, -1, "Change Event on Custom Node", typeof(hkEvent),
            null, GetParentFile(), hkClassEnum.hkbEventDescription, true, true, "Select Event");
            eeEv.DataChangeCallback += new hkObjectEllipsis.Callback(this.eventEllipsis_DataChangeCallback);
            eeEv.Tag = y;
            theGrid.AddControl(eeEv, 3, y);
        }

        private void eventEllipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }


        /// <summary>
        /// Event payload selector, handled the same way as events.
        /// </summary>
        private void InitEventPayload(int y, object val)
        {
            hkObjectEllipsis eePay = new hkObjectEllipsis(val as hkIRefBase, -1, "Change Event Payload on Custom Node", typeof(hkCustomEventPayload),
            null, GetParentFile(), hkClassEnum.hkbEventPayloadDescription, true, true, "Select Event Payload");
            eePay.DataChangeCallback += new hkObjectEllipsis.Callback(this.eventPayloadEllipsis_DataChangeCallback);
            eePay.Tag = y;
            theGrid.AddControl(eePay, 3, y);
        }

        private void eventPayloadEllipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }




        /// <summary>
        /// Pads the list so index y exists, e.g. with 2 entries and y = 4 three entries are
        /// appended, then sets row y.
        /// </summary>
        private void SetRowIsRagdoll(int y, bool val)
        {
            while (y >= m_rowIsRagdoll.Count)
            {
                m_rowIsRagdoll.Add(val);
            }
            m_rowIsRagdoll[y] = val;
        }

        private void InitBoneIdx(int y, object val)
        {
            SetRowIsRagdoll(y, false);
            doInitBoneIdx(y, val);
        }

        private void InitRagdollBoneIdx(int y, object val)
        {
            SetRowIsRagdoll(y, true);
            doInitBoneIdx(y, val);
        }

        /// <summary>
        /// Editable text showing "index  -  bone name", plus an ellipsis that opens the bone
        /// picker; typed text is parsed back by boneidxStringChange. m_rowIsRagdoll must already
        /// hold this row, which the two callers ensure.
        /// </summary>
        private void doInitBoneIdx(int y, object val)
        {
            short boneidx = short.Parse(val.ToString());

            string boneName = GetBoneName(y, boneidx);

            hkEditableEllipsisTextBox ee = new hkEditableEllipsisTextBox();
            ee.ChildButton.MouseClick += new MouseEventHandler(this.boneidx_ellipsis_MouseClick);

            ee.ChildTextBox.Text = boneName;
            ee.ChildTextBox.KeyPress += new KeyPressEventHandler(this.boneidx_text_KeyPress);
            ee.ChildTextBox.Leave += new EventHandler(this.boneidx_text_Leave);
            ee.ChildTextBox.LostFocus += new System.EventHandler(this.boneidx_text_LostFocus);
            ee.ChildTextBox.GotFocus += new System.EventHandler(this.boneidx_text_GotFocus);

            ee.ChildTextBox.ReadOnly = false;

            ee.Tag = y;
            ee.ChildButton.Tag = y;
            ee.ChildTextBox.Tag = y;
            theGrid.AddControl(ee, 3, y);
        }


        // Called when the underlying bone index is determined, so that it has a ragdoll flag, because we know what
        // it should be associated with.  If it's a non-ragdoll bone index, than just show the bone array.
        // If it is a ragdoll bone index, check to see if there was actually a selected character/ragdoll, if there was
        // then show it.  If not, just show a "ragdoll bone 3" or whatever, saying that it can't figure it out.
        private string GetBoneName(int row, int boneidx)
        {
            // Falls back to the bare number when the index is outside the list, e.g. -1, or 12
            // with 10 bones. Without a loaded list the number is followed by a note that no
            // skeleton or ragdoll is available.
            string boneName = "" + boneidx;

            hkBoneInfoConsolidator bic = m_rowIsRagdoll[row] ? m_ragdollBones : m_bones;

            if (bic.RawList != null)
            {
                if (boneidx > -1 && boneidx < bic.RawList.Count)
                {
                    boneName = boneidx + "  -  " + bic.RawList[boneidx].Name;
                }
                return boneName;
            }
            else
            {
                return boneName + (m_rowIsRagdoll[row] ? "  (no ragdoll available)" : "  (no skeleton available)");
            }
        }


        /// <summary>
        /// The stored value is the picker's starting choice; a different pick is written into the
        /// text box and committed through the same path as typing.
        /// </summary>
        protected void boneidx_ellipsis_MouseClick(object sender, MouseEventArgs args)
        {
            Control c = sender as Control;

            int idx = getIntTag(c);

            int curr = int.Parse(GetValue(idx).ToString());

            int picked = m_rowIsRagdoll[idx] ? hkSelectBoneForm.DoSelectRagdollBoneForm(curr) : hkSelectBoneForm.DoSelectBoneForm(curr);

            if (picked != curr)
            {
                hkEditableEllipsisTextBox ee = c.Parent as hkEditableEllipsisTextBox;
                if (ee != null)
                {
                    ee.ChildTextBox.Text = GetBoneName(idx, picked);
                    boneidxStringChange(ee.ChildTextBox);
                }
            }
        }


        private void boneidx_text_GotFocus(object sender, System.EventArgs e)
        {
            (sender as Control).Focus();
        }


        private void boneidx_text_LostFocus(object sender, System.EventArgs e)
        {
            boneidxStringChange(sender);
        }


        private void boneidx_text_Leave(object sender, System.EventArgs e)
        {
            boneidxStringChange(sender);
        }


        private void boneidx_text_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                boneidxStringChange(sender);
            }
        }


        /// <summary>
        /// Parses the leading number of the text, clamps it to -1..999 and stores it. With value 12
        /// shown as "12  -  Spine", nothing is committed, because the leading "12" equals the
        /// stored value; typing "40 x" stores 40 and shows it with its bone name. Text without a
        /// leading number makes short.Parse throw, and the catch puts the stored value's plain
        /// number back.
        /// </summary>
        private void boneidxStringChange(Object sender)
        {
            if (m_initializing)
            {
                return;
            }

            TextBox tb = sender as TextBox;

            int row = getIntTag(tb);

            short boneidx = -999;
            try
            {
                string curText = tb.Text;

                string cur = GetValue(row).ToString();

                if (curText == cur)
                {
                    return;
                }

                curText = curText.Trim();

                for (int i = 0; i < curText.Length; i++)
                {
                    if ("1234567890+-".IndexOf(curText[i]) < 0)
                    {
                        curText = curText.Substring(0, i);
                        break;
                    }
                }


                boneidx = short.Parse(curText);

                if (boneidx < -1)
                {
                    boneidx = -1;
                }
                else if (boneidx > 999)
                {
                    boneidx = 999;
                }


                if (curText == cur)
                {
                    return;
                }

                m_initializing = true;

                tb.Text = GetBoneName(row, boneidx);
                tb.Update();

                m_initializing = false;
            }
            catch
            {
                m_initializing = true;

                tb.Text = GetValue(row).ToString();
                tb.Update();

                m_initializing = false;

                return;
            }


            // Stored without immediate write-through, so RebuildNode applies it.
            hkUndoSystem.BeginGroup("Change Bone Index in Custom Node");

            SetValue(row, boneidx, false, false);

            RebuildNode();

            hkUndoSystem.EndGroup("Change Bone Index in Custom Node");
        }




        /// <summary>
        /// Variable selector for index-style parameters that shows variable types; unlike the
        /// binding selector, its list is not filtered by type.
        /// </summary>
        private void InitVariableIdx(int y, object val)
        {
            hkObjectEllipsis veFV = new hkObjectEllipsis(val as hkIRefBase, -1, "Change Variable Index on Custom Node", typeof(hkFloatVariable),
            null, GetParentFile(),
            hkClassEnum.hkbVariableDescription, true, true, "Select Variable to Index");
            veFV.DataChangeCallback += new hkObjectEllipsis.Callback(this.varIdxEllipsis_DataChangeCallback);
            veFV.Tag = y;
            veFV.DisplayVariableTypes = true;
            theGrid.AddControl(veFV, 3, y);
        }

        private void varIdxEllipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }

        /// <summary>
        /// Attribute selector bound to the current ref; a change is stored and applied by a
        /// rebuild.
        /// </summary>
        private void InitAttributeIdx(int y, object val)
        {
            hkObjectEllipsis veA = new hkObjectEllipsis(val as hkIRefBase, -1, "Change Attribute Index on Custom Node", typeof(hkAttribute),
            null, GetParentFile(), hkClassEnum.hkbAttributeDescription, true, true, "Select Attribute to Index");
            veA.DataChangeCallback += new hkObjectEllipsis.Callback(this.attribIdxEllipsis_DataChangeCallback);
            veA.Tag = y;
            theGrid.AddControl(veA, 3, y);
        }

        private void attribIdxEllipsis_DataChangeCallback(hkObjectEllipsis ell, hkIRefBase theRef, int idx)
        {
            int i = (int)ell.Tag;
            SetValue(i, theRef, false, false);
            RebuildNode();
        }


        /// <summary>
        /// Variable selector filtered to variables of this row's type, sharing the filter and
        /// change callbacks of the variable-binding editor.
        /// </summary>
        private void InitObjectPtr(int y, object val)
        {
            hkObjectEllipsis veO = new hkObjectEllipsis(val as hkIRefBase, -1, "Change Object Pointer Variable on Custom Node", typeof(hkFloatVariable),
            null, GetParentFile(),
            hkClassEnum.hkbVariableDescription, true, true, "Select Object Pointer Variable to Index");
            veO.ListFilterCallback += new hkObjectEllipsis.Callback2(this.variable_ellipsis_ListFilterCallback);
            veO.DataChangeCallback += new hkObjectEllipsis.Callback(this.variable_ellipsis_DataChangeCallback);
            veO.NewVarSubType = GetVarTypeFromRawType(GetType(y));
            veO.Tag = y;
            veO.DisplayVariableTypes = true;
            theGrid.AddControl(veO, 3, y);
        }


        private void InitChildEventPayload(int y, object val)
        {
            hkEllipsisTextBox eeEpayRef = new hkEllipsisTextBox();
            eeEpayRef.ChildButton.MouseClick += new MouseEventHandler(this.eventPayload_ellipsis_MouseClick);

            eeEpayRef.AllowDrop = true;
            eeEpayRef.DragOver += new System.Windows.Forms.DragEventHandler(this.eventPayload_TextBox_DragOver);
            eeEpayRef.DragDrop += new System.Windows.Forms.DragEventHandler(this.eventPayload_TextBox_DragDrop);
            eeEpayRef.ChildTextBox.DoubleClick += new System.EventHandler(this.eventPayload_TextBox_DoubleClick);

            hkNameEditHelper.ShowTargetNameInTextBox(eeEpayRef.ChildTextBox, val as hkIRefBase, 0, "Child Event Payload");

            eeEpayRef.Tag = y;
            eeEpayRef.ChildButton.Tag = y;
            eeEpayRef.ChildTextBox.Tag = y;
            theGrid.AddControl(eeEpayRef, 3, y);

        }


        /// <summary>
        /// Child reference cell: shows the target's name, accepts dropped generators, opens a
        /// picker from the ellipsis, and selects the child on double-click. The modifier variant
        /// differs only in the accepted type and its handlers.
        /// </summary>
        private void InitChildGeneratorNode(int y, object val)
        {
            hkEllipsisTextBox eeCgenRef = new hkEllipsisTextBox();
            eeCgenRef.ChildButton.MouseClick += new MouseEventHandler(this.generator_ellipsis_MouseClick);

            eeCgenRef.AllowDrop = true;
            eeCgenRef.DragOver += new System.Windows.Forms.DragEventHandler(this.generator_TextBox_DragOver);
            eeCgenRef.DragDrop += new System.Windows.Forms.DragEventHandler(this.generator_TextBox_DragDrop);
            eeCgenRef.ChildTextBox.DoubleClick += new System.EventHandler(this.generator_TextBox_DoubleClick);

            hkNameEditHelper.ShowTargetNameInTextBox(eeCgenRef.ChildTextBox, val as hkIRefBase, 0, "Child Generator");

            eeCgenRef.Tag = y;
            eeCgenRef.ChildButton.Tag = y;
            eeCgenRef.ChildTextBox.Tag = y;
            theGrid.AddControl(eeCgenRef, 3, y);
        }


        private void InitChildModifierNode(int y, object val)
        {
            hkEllipsisTextBox eeModRef = new hkEllipsisTextBox();
            eeModRef.ChildButton.MouseClick += new MouseEventHandler(this.modifier_ellipsis_MouseClick);

            eeModRef.AllowDrop = true;
            eeModRef.DragOver += new System.Windows.Forms.DragEventHandler(this.modifier_TextBox_DragOver);
            eeModRef.DragDrop += new System.Windows.Forms.DragEventHandler(this.modifier_TextBox_DragDrop);
            eeModRef.ChildTextBox.DoubleClick += new System.EventHandler(this.modifier_TextBox_DoubleClick);



            hkNameEditHelper.ShowTargetNameInTextBox(eeModRef.ChildTextBox, val as hkIRefBase, 0, "Child Modifier");

            eeModRef.Tag = y;
            eeModRef.ChildButton.Tag = y;
            eeModRef.ChildTextBox.Tag = y;
            theGrid.AddControl(eeModRef, 3, y);
        }



        private void eventPayload_TextBox_DoubleClick(object sender, EventArgs e)
        {
            modgen_TextBox_DoubleClick(sender, e);
        }

        private void generator_TextBox_DoubleClick(object sender, EventArgs e)
        {
            modgen_TextBox_DoubleClick(sender, e);
        }

        private void modifier_TextBox_DoubleClick(object sender, EventArgs e)
        {
            modgen_TextBox_DoubleClick(sender, e);
        }

        /// <summary>
        /// Selects the referenced child node in the editor within its own undo group; an empty ref
        /// does nothing.
        /// </summary>
        private void modgen_TextBox_DoubleClick(object sender, EventArgs e)
        {
            int row = getIntTag(sender as Control);

            hkRefMaker<hkBaseNode> theRef = GetValue(row) as hkRefMaker<hkBaseNode>;

            if (theRef != null && 0 < theRef.RefCount)
            {
                hkIRefBase r = theRef.GetRef(0);

                if (r != null)
                {
                    hkBaseNode node = r.OwnerObj as hkBaseNode;

                    if (node != null)
                    {
                        hkUndoSystem.BeginGroup("Select Child Node");

                        hkDataStore.Selection.SelectChild(node);

                        hkUndoSystem.EndGroup("Select Child Node");
                    }
                }
            }
        }


        private void eventPayload_TextBox_DragOver(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragOver(sender, e, typeof(hkCustomEventPayload));
        }

        private void generator_TextBox_DragOver(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragOver(sender, e, typeof(hkIGeneratorCLI));
        }

        private void modifier_TextBox_DragOver(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragOver(sender, e, typeof(hkIModifierCLI));
        }

        /// <summary>
        /// Only signals that a drop is possible; the row's value is not looked at until the drop
        /// itself.
        /// </summary>
        private void modgen_TextBox_DragOver(Object sender, DragEventArgs e, Type typeAccepted)
        {
            hkBaseNode iOwnThisNode = GetBaseNode();

            hkBaseNode baseNode = hkDataStore.GetFilteredDraggedObject(e, typeAccepted, iOwnThisNode, true, false);

            if (baseNode != null)
            {
                e.Effect = e.AllowedEffect;
            }
        }


        private void eventPayload_TextBox_DragDrop(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragDrop(sender, e, typeof(hkCustomEventPayload), "Event Payload");
        }

        private void generator_TextBox_DragDrop(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragDrop(sender, e, typeof(hkIGeneratorCLI), "Generator");
        }

        private void modifier_TextBox_DragDrop(Object sender, DragEventArgs e)
        {
            modgen_TextBox_DragDrop(sender, e, typeof(hkIModifierCLI), "Modifier");
        }

        /// <summary>
        /// Replaces the row's child ref with one targeting the dropped node; rows whose value is
        /// not a base-node ref ignore the drop. The new ref goes through SetValue, which makes one
        /// owned copy per node.
        /// </summary>
        private void modgen_TextBox_DragDrop(Object sender, DragEventArgs e, Type typeAccepted, string typeString)
        {
            hkBaseNode iOwnThisNode = GetBaseNode();

            hkBaseNode baseNode = hkDataStore.GetFilteredDraggedObject(e, typeAccepted, iOwnThisNode, true, true);

            if (baseNode != null)
            {
                int row = getIntTag(sender as Control);

                hkRefMaker<hkBaseNode> theRef = GetValue(row) as hkRefMaker<hkBaseNode>;

                if (theRef != null)
                {
                    string undoString = "Assign " + typeString + " to Custom Node";

                    hkUndoSystem.BeginGroup(undoString);

                    hkRefMaker<hkBaseNode> newRef = new hkRefMaker<hkBaseNode>();

                    newRef.ClearRefs();
                    newRef.AddRef(baseNode.ParentNodes);

                    SetValue(row, newRef, false, false);

                    RebuildNode();

                    FillGrid();

                    hkUndoSystem.EndGroup(undoString);
                }
            }
        }




        protected void eventPayload_ellipsis_MouseClick(object sender, MouseEventArgs args)
        {
            modgen_ellipsis_MouseClick(sender, args, "Event Payload");
        }

        protected void generator_ellipsis_MouseClick(object sender, MouseEventArgs args)
        {
            modgen_ellipsis_MouseClick(sender, args, "Generator");
        }

        protected void modifier_ellipsis_MouseClick(object sender, MouseEventArgs args)
        {
            modgen_ellipsis_MouseClick(sender, args, "Modifier");
        }




        /// <summary>
        /// Picker for a child: it lists candidates of the matching kind from the node's file,
        /// ignores ones that would create circular dependencies, and preselects the current target.
        /// On OK the chosen node, or none to clear the child, is stored as a new ref in one undo
        /// group, followed by a rebuild and a redraw. A chosen node implementing hkIRebuild gets
        /// RebuildNew first.
        /// </summary>
        protected void modgen_ellipsis_MouseClick(object sender, MouseEventArgs args, string typeString)
        {
            int row = getIntTag(sender as Control);

            hkRefMaker<hkBaseNode> theRef = GetValue(row) as hkRefMaker<hkBaseNode>;

            if (theRef != null)
            {
                hkSelectObjectsForm form = new hkSelectObjectsForm("Select Child " + typeString, true, false, true, hkClassEnum.hkbGenerator, GetParentFile());

                switch (typeString)
                {
                    case "Event Payload": form.NewClassSuperType = "Event Payload"; break;
                    case "Generator": form.NewClassSuperType = "Generator"; break;
                    case "Modifier": form.NewClassSuperType = "Modifier"; break;
                }

                List<hkIRefFileItem> items = null;
                switch (typeString)
                {
                    case "Event Payload": items = GetParentFile().EnumItems(typeof(hkCustomEventPayload), "", 1, -1); break;
                    case "Generator": items = GetParentFile().LooselyEnumItems(typeof(hkIGeneratorCLI), "", 1, -1); break;
                    case "Modifier": items = GetParentFile().LooselyEnumItems(typeof(hkIModifierCLI), "", 1, -1); break;
                }

                items.Sort(new hkIRefFileItemComparer());

                hkSelectObjectsForm.AppendList(form.TargetList, items);

                form.IgnoreList = hkSelectObjectsForm.GetCircularDependencies(GetBaseNode(), form.TargetList);

                if (theRef.QuickDeref(0) != null)
                {
                    hkSelectObjectsForm.AppendList(form.OldSelectionTargets, theRef);
                }


                DialogResult dr = form.ShowDialog();

                if (dr == DialogResult.OK)
                {
                    string undoString = "";

                    if (form.NewSelectionTargets.Count > 0)
                    {
                        undoString = "Create and assign new child " + typeString + " to custom node.";
                    }
                    else
                    {
                        undoString = "Clear child " + typeString + " on custom node.";
                    }

                    hkUndoSystem.BeginGroup(undoString);


                    hkBaseNode newSelectionObject = null;

                    if (form.NewSelectionTargets.Count > 0 && form.NewSelectionTargets[0] != null)
                    {
                        newSelectionObject = form.NewSelectionTargets[0].OwnerObj as hkBaseNode;
                    }



                    if (newSelectionObject as hkIRebuild != null)
                    {
                        (newSelectionObject as hkIRebuild).RebuildNew();
                    }

                    hkRefMaker<hkBaseNode> newRef = new hkRefMaker<hkBaseNode>();

                    newRef.ClearRefs();

                    if (newSelectionObject != null)
                    {
                        newRef.AddRef(newSelectionObject.ParentNodes);
                    }

                    SetValue(row, newRef, false, false);

                    RebuildNode();

                    FillGrid();

                    hkUndoSystem.EndGroup(undoString);
                }
            }
        }




        /// <summary>
        /// Estimates a width at 8 pixels per character of the longest name, e.g. 12 characters give
        /// 96; an empty array gives -1.
        /// </summary>
        private int GuessNecessaryWidthToDisplay(string[] names)
        {
            int guessCharWidthToMeasure = 8;
            int measuredSize = -1;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Length * guessCharWidthToMeasure > measuredSize)
                {
                    measuredSize = names[i].Length * guessCharWidthToMeasure;
                }
            }

            return measuredSize;
        }


        /// <summary>
        /// Row type at the displayed level: the element type for arrays, the property type for
        /// structures. Like GetValue and GetPropertyInfo, it reads StackTop only, so it describes
        /// the first node.
        /// </summary>
        private Type GetType(int row)
        {
            StackElement st = StackTop;

            if (st.IsArray)
            {
                return st.ArrayDataType;
            }
            return st.GetPropInfo(row).PropertyType;
        }

        private PropertyInfo GetPropertyInfo(int row)
        {
            StackElement st = StackTop;
            return st.GetPropInfo(row);
        }

        private object GetValue(int row)
        {
            StackElement st = StackTop;

            if (st.IsArray)
            {
                return st.ArrayData[row];
            }

            return st.GetParameterVal(row);
        }


        /// <summary>
        /// Only the first node's file is marked as modified.
        /// </summary>
        private void MakeFileDirty()
        {
            hkBaseNode baseNode = GetBaseNode();

            if (baseNode != null)
            {
                hkRefFile theFile = baseNode.ParentFile.QuickDeref(0);

                if (theFile != null)
                {
                    theFile.Dirty = true;
                }
            }
        }



        /// <summary>
        /// Writes one row on every selected node at the current level. A plain value replaces the
        /// slot as it is. A ref value serves as a template: its first target is taken out, and each
        /// node gets its own new ref of the same kind, owned by that node and pointing at that
        /// target. A node is skipped unless old and new are both refs or both plain and the ref
        /// types match, unless force is set. immediate also converts the value and writes it into
        /// the runtime object.
        /// </summary>
        private void SetValue(int row, object val, bool immediate, bool force)
        {
            bool isComingRef = false;
            hkIRefBase previousRef = null;

            // The template's target is detached now so the template never keeps it; previousRef is
            // added back per node below.
            if (val is hkIRefBase)
            {
                isComingRef = true;
                hkIRefBase newRef = val as hkIRefBase;

                if (newRef.RefCount > 0)
                {
                    previousRef = newRef.GetRef(0);
                    newRef.ClearRefs();
                }
            }

            // Ref changes are bracketed by the auto-deleting mode of hkRefUtils until the loop
            // ends.
            if ( isComingRef )
            {
                hkRefUtils.BeginAutoDeleting();
            }

            List<hkICustomNode> customNodes = GetCustomNodes();

            bool[] validityChanged = new bool[customNodes.Count];

            for (int i = 0; i < customNodes.Count; i++ )
            {
                // Validity before the change, compared afterwards to decide whether a rebuild is
                // needed.
                bool oldValid = false;
                string validErr = "";

                hkbNode node = customNodes[i].CustomNodeCLI as hkbNode;
                if (node != null)
                {
                    oldValid = Havok.Methods.isValid(node, ref validErr);
                }

                StackElement prevSel = m_theStack[i];

                if (prevSel != null && row < prevSel.GetNumRowsShowing())
                {
                    object oldValue = prevSel.GetVal(row);

                    bool isOldRef = (oldValue is hkIRefBase);

                    // Example: replacing a variable ref by a float without force leaves that node
                    // unchanged; PickVariable and the Fixed branch pass force for such switches.
                    if (force || isComingRef == isOldRef)
                    {
                        bool typeChange = false;

                        if (isComingRef)
                        {
                            if (isOldRef)
                            {
                                Type oldType = (oldValue as hkIRefBase).DerefType;
                                Type newType = (val as hkIRefBase).DerefType;

                                if (oldType != newType)
                                {
                                    if (!force)
                                    {
                                        continue;
                                    }
                                    typeChange = true;
                                }
                            }
                        }

                        // The old binding is cleared before the slot is reused or replaced.
                        if (isOldRef)
                        {
                            (oldValue as hkIRefBase).ClearRefs();
                        }

                        if (isComingRef)
                        {
                            // A new ref object is made when the slot was plain or held another ref
                            // type; only these four ref kinds are handled.
                            if (!isOldRef || typeChange)
                            {
                                if (val is hkRefMaker<hkFloatVariable>)
                                {
                                    hkRefMaker<hkFloatVariable> fr = new hkRefMaker<hkFloatVariable>();
                                    prevSel.SetVal(row, fr);
                                    fr.SetOwner(customNodes[i]);
                                    if (previousRef != null)
                                    {
                                        fr.AddRef(previousRef);
                                    }
                                }
                                else if (val is hkRefMaker<hkEvent>)
                                {
                                    hkRefMaker<hkEvent> fr = new hkRefMaker<hkEvent>();
                                    prevSel.SetVal(row, fr);
                                    fr.SetOwner(customNodes[i]);
                                    if (previousRef != null)
                                    {
                                        fr.AddRef(previousRef);
                                    }
                                }
                                else if (val is hkRefMaker<hkBaseNode>)
                                {
                                    hkRefMaker<hkBaseNode> fr = new hkRefMaker<hkBaseNode>();
                                    prevSel.SetVal(row, fr);
                                    fr.SetOwner(customNodes[i]);
                                    if (previousRef != null)
                                    {
                                        fr.AddRef(previousRef);
                                    }
                                }
                                else if (val is hkRefMaker<hkCharacterProperty>)
                                {
                                    hkRefMaker<hkCharacterProperty> fr = new hkRefMaker<hkCharacterProperty>();
                                    prevSel.SetVal(row, fr);
                                    fr.SetOwner(customNodes[i]);
                                    if (previousRef != null)
                                    {
                                        fr.AddRef(previousRef);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Unexpected reference type when setting value in custom node.");
                                }
                            }
                            else
                            {
                                // the new object to beadded to the "stub" was already added to the same owner...  having both would
                                // cause duplicates...  but we need to have the "old" added back, as the newversion was created
                                // with a clear
                                if (previousRef != null)
                                {
                                    (oldValue as hkIRefBase).AddRef(previousRef);
                                }
                            }
                        }
                        else
                        {
                            prevSel.SetVal(row, val);
                        }

                        // Immediate writes also reach the runtime data: the value is converted for
                        // the target type and written into the array element or the named property
                        // of DataObj. If conversion fails, only the parameter list holds the new
                        // value.
                        if (immediate)
                        {
                            if (prevSel.IsArray)
                            {
                                hkCustomParameterListIterator.ItemTypeEnum type = hkCustomParameterListIterator.GetItemTypeEnum(prevSel.ArrayDataType, prevSel.ArrayPropInfo);

                                object newVal = null;

                                bool okConvert = hkCustomNodeRebuildHelpers.ConvertObjectBeforeSetting(type, prevSel.ArrayDataType, val, ref newVal);

                                if (okConvert)
                                {
                                    hkCustomParameterListIterator.SetArrayElement(prevSel.DataObj, row, newVal);
                                }
                            }
                            else
                            {
                                hkCustomParameterListIterator.ItemTypeEnum type = hkCustomParameterListIterator.GetItemTypeEnum(prevSel.GetPropInfo(row).PropertyType, prevSel.GetPropInfo(row));

                                object newVal = null;

								bool okConvert = hkCustomNodeRebuildHelpers.ConvertObjectBeforeSetting(type, prevSel.PropInfoArray[prevSel.PropInfoIdxMap[row]].PropertyType, val, ref newVal);

                                if (okConvert)
                                {
                                    hkRefUtils.SetProp(prevSel.DataObj, prevSel.GetPropInfo(row).Name, newVal);
                                }
                            }
                        }


                        bool newValid = false;
                        if (node != null)
                        {
                            newValid = Havok.Methods.isValid(node, ref validErr);
                        }
                        validityChanged[i] = (oldValid != newValid);
                    }
                }
            }

            if ( isComingRef )
            {
                hkRefUtils.EndAutoDeleting();
            }

            MakeFileDirty();


            // One rebuild covers all nodes.
            for (int i = 0; i < validityChanged.Length; i++)
            {
                if (validityChanged[i])
                {
                    RebuildNode();
                    break;
                }
            }

            // The value cell's mismatch colour is cleared after any edit.
            MakeCellPink(3, row, false);
        }





        /// <summary>
        /// Row number stored in a control's Tag, or -1 when the Tag is missing or not a number.
        /// </summary>
        private static int getIntTag(Control c)
        {
            try
            {
                return int.Parse(c.Tag.ToString());
            }
            catch
            {
            }
            return -1;
        }



        private void theGrid_SelectionChanged(object sender, EventArgs e)
        {
            updateUpDownButtons();
        }

        /// <summary>
        /// Up is enabled from row 1 on and down up to the second-to-last row; both are off without
        /// a current cell. Nothing changes while the buttons are hidden.
        /// </summary>
        private void updateUpDownButtons()
        {
            if (!moveUpButton.Visible)
            {
                return;
            }

            if (theGrid.CurrentCell != null)
            {
                moveUpButton.Enabled = (theGrid.CurrentCell.RowIndex > 0);
                moveDownButton.Enabled = (theGrid.CurrentCell.RowIndex < theGrid.Rows.Count - 1);
            }
            else
            {
                moveUpButton.Enabled = false;
                moveDownButton.Enabled = false;
            }
        }


        /// <summary>
        /// The import buttons appear only for a single selected Sequence Modifier. At the root
        /// every navigation and array button is off. Below it the parent button is on, and the
        /// array buttons appear when the level's data object is an hkArray or has both an indexer
        /// and a Count property. The resize button is shown only for bone weight arrays.
        /// </summary>
        private void updateTitleAndButtons()
        {
            hkICustomNode customNode = GetCustomNode();
            if (customNode == null)
            {
                return;
            }

            if (GetCustomNodeSuperType() == "Modifier" && GetCustomNodeType() == "Sequence Modifier" && !IsMultipleSelection())
            {
                loadEventsButton.Visible = true;
                loadVariablesButton.Visible = true;
            }
            else
            {
                loadEventsButton.Visible = false;
                loadVariablesButton.Visible = false;
            }


            StackElement st = StackTop;


            if (st == null)
            {
                editingTextBox.Text = "";
                editingTextBox.Update();
                showParentPropertiesButton.Enabled = false;
                addElementButton.Visible = false;
                removeElementButton.Visible = false;
                resizeButton.Visible = false;
                moveUpButton.Visible = false;
                moveDownButton.Visible = false;
                return;
            }

            editingTextBox.Text = st.TitleString;
            editingTextBox.Update();



            if (st.TitleString == "Top")
            {
                showParentPropertiesButton.Enabled = false;
                addElementButton.Visible = false;
                removeElementButton.Visible = false;
                resizeButton.Visible = false;
                moveUpButton.Visible = false;
                moveDownButton.Visible = false;
            }
            else
            {
                showParentPropertiesButton.Enabled = true;

                if ((st.DataObj.GetType().Name.StartsWith("hkArray`")) ||
                    (st.DataObj.GetType().GetMethod("get_Item") != null && st.DataObj.GetType().GetProperty("Count") != null))
                {
                    addElementButton.Visible = true;
                    removeElementButton.Visible = true;
                    resizeButton.Visible = (st.ArrayIsBoneWeights || st.ArrayIsRagdollBoneWeights);
                    moveUpButton.Visible = true;
                    moveDownButton.Visible = true;
                }
                else
                {
                    addElementButton.Visible = false;
                    removeElementButton.Visible = false;
                    resizeButton.Visible = false;
                    moveUpButton.Visible = false;
                    moveDownButton.Visible = false;
                }
            }
        }


        /// <summary>
        /// Owner of the idx-th target of a ref, or null for no ref, an index outside the targets,
        /// or a null target.
        /// </summary>
        private object TryToGetTargetOwner(hkIRefBase maker, int idx)
        {
            if (maker != null)
            {
                if (idx >= 0 && idx < maker.RefCount)
                {
                    hkIRefBase target = maker.GetRef(idx);
                    if (target != null)
                    {
                        return (target.OwnerObj);
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Double-clicking a row that refers to a base node selects that node (from scratch when
        /// several nodes are selected, as a child otherwise) and notifies listeners. Any other row
        /// goes to PopulateGridPush, which leaves the level unchanged for plain values but still
        /// redraws.
        /// </summary>
        private void theGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            int rows = NumRowsShowing;

            if (e.RowIndex >= 0 && e.RowIndex < rows)
            {
                object val = GetValue(e.RowIndex);

                hkIRefBase valRef = val as hkIRefBase;

                object owner = TryToGetTargetOwner(valRef, 0);

                if (owner is hkBaseNode)
                {
                    hkUndoSystem.BeginGroup("Select Child of Custom Node");

                    if ( IsMultipleSelection())
                    {
                        hkDataStore.Selection.SelectFromScratch((hkBaseNode)owner, null);
                    }
                    else
                    {
                        hkDataStore.Selection.SelectChild((hkBaseNode)owner);
                    }

                    hkMessagePump.Send(null, "SelectionChange", "from custom node double-click", null, null);

                    hkUndoSystem.EndGroup("Select Child of Custom Node");

                    return;
                }

                PopulateGridPush(e.RowIndex);
            }
        }

        private void showParentPropertiesButton_Click(object sender, EventArgs e)
        {
            PopulateGridPop();
        }

        /// <summary>
        /// Grows the current array by one default element on every node; only elements that have
        /// ArrayData are touched.
        /// </summary>
        private void addElementButton_Click(object sender, EventArgs e)
        {
            hkUndoSystem.BeginGroup("Add Array Element to Custom Node");
            for (int i = 0; i < m_theStack.Count; i++)
            {
                StackElement element = m_theStack[i];

                if (element != null && element.ArrayData != null)
                {
                    hkCustomParameterListIterator.GrowArrayByOne(element.ArrayData, element.ArrayDataType, element.ArrayPropInfo);
                }
            }
            RebuildNode();
            hkUndoSystem.EndGroup("Add Array Element to Custom Node");

            FillGrid();
        }

        /// <summary>
        /// Removes the current row from every node's array that is long enough, clearing any ref in
        /// it first, inside an auto-deleting bracket and one undo group. Afterwards the cursor
        /// stays on the same index or moves to the new last row, e.g. removing row 2 of 3 leaves 2
        /// rows and selects row 1.
        /// </summary>
        private void removeElementButton_Click(object sender, EventArgs e)
        {
            StackElement st = StackTop;

            if (theGrid.CurrentCell != null)
            {
                int row = theGrid.CurrentCell.RowIndex;

                if (row >= 0 && row < st.ArrayData.Count)
                {
                    hkUndoSystem.BeginGroup("Remove Array Element from Custom Node");

                    RebuildUnhookVars();

                    hkRefUtils.BeginAutoDeleting();

                    for (int i = 0; i < m_theStack.Count; i++)
                    {
                        StackElement element = m_theStack[i];

                        if (element != null && element.ArrayData != null && row < element.ArrayData.Count)
                        {
                            hkIRefBase rr = element.ArrayData[row] as hkIRefBase;
                            if (rr != null)
                            {
                                rr.ClearRefs();
                            }

                            element.ArrayData.RemoveAt(row);
                        }
                    }

                    hkRefUtils.EndAutoDeleting();

                    RebuildNode();

                    hkUndoSystem.EndGroup("Remove Array Element from Custom Node");

                    FillGrid();

                    if (row < st.ArrayData.Count)
                    {
                        theGrid.MoveToCell(0, row, true);
                    }
                    else if (st.ArrayData.Count > 0)
                    {
                        theGrid.MoveToCell(0, st.ArrayData.Count - 1, true);
                    }
                }
            }
        }


        /// <summary>
        /// Number of rigid bodies in the current character's ragdoll, or -1 when there is no
        /// character, no ragdoll or no bodies.
        /// </summary>
        private int getCurrentRagdollBoneCount()
        {
            hkCharacter theRootCharacter = hkDataStore.CurrentCharacter.QuickDeref(0);

            if (theRootCharacter != null && theRootCharacter.RagdollInstance != null)
            {
                int count = theRootCharacter.RagdollInstance.m_rigidBodies.Count;

                if (count > 0)
                {
                    return count;
                }
            }

            return -1;
        }



        /// <summary>
        /// Resizes every node's array to the ragdoll body count or the skeleton bone count. Nothing
        /// changes unless that count is above 1 and differs from the displayed array's length. The
        /// non-ragdoll branch reads m_bones as filled by FillGridWithArray.
        /// </summary>
        private void resizeButton_Click(object sender, EventArgs e)
        {
            StackElement st = StackTop;

            if (st.ArrayIsRagdollBoneWeights)
            {
                int cnt = getCurrentRagdollBoneCount();

                if (cnt > 1 && cnt != st.ArrayData.Count)
                {
                    hkUndoSystem.BeginGroup("Resize Ragdoll Bone Weight Array to Match Number of Bones in Character");
                    RebuildUnhookVars();

                    for (int i = 0; i < m_theStack.Count; i++)
                    {
                        StackElement element = m_theStack[i];

                        if (element != null && element.ArrayData != null)
                        {
                            hkCustomParameterListIterator.AdjustArraySize(element.ArrayData, cnt, element.ArrayDataType,
                                element.ArrayPropInfo);
                        }
                    }

                    RebuildNode();
                    hkUndoSystem.EndGroup("Resize Ragdoll Bone Weight Array to Match Number of Bones in Character");

                    FillGrid();
                }
            }
            else
            {
                if (m_bones.RawList != null && m_bones.RawList.Count > 1 && m_bones.RawList.Count != st.ArrayData.Count)
                {
                    hkUndoSystem.BeginGroup("Resize Bone Weight Array to Match Number of Bones in Character");
                    RebuildUnhookVars();

                    for (int i = 0; i < m_theStack.Count; i++)
                    {
                        StackElement element = m_theStack[i];

                        if (element != null && element.ArrayData != null)
                        {
                            hkCustomParameterListIterator.AdjustArraySize(element.ArrayData, m_bones.RawList.Count, element.ArrayDataType,
                                element.ArrayPropInfo);
                        }
                    }

                    RebuildNode();
                    hkUndoSystem.EndGroup("Resize Bone Weight Array to Match Number of Bones in Character");

                    FillGrid();
                }
            }

        }

        /// <summary>
        /// Swaps row with row - 1 on every node whose array is long enough, then keeps the moved
        /// element selected.
        /// </summary>
        private void moveUpButton_Click(object sender, EventArgs e)
        {
            StackElement st = StackTop;

            if (theGrid.CurrentCell != null)
            {
                int row = theGrid.CurrentCell.RowIndex;

                if (row >= 1 && row < st.ArrayData.Count)
                {
                    hkUndoSystem.BeginGroup("Move Array Element Up in Custom Node");

                    RebuildUnhookVars();

                    for (int i = 0; i < m_theStack.Count; i++)
                    {
                        StackElement element = m_theStack[i];

                        if (element != null && element.ArrayData != null && row < element.ArrayData.Count)
                        {
                            object swap = element.ArrayData[row - 1];
                            element.ArrayData[row - 1] = element.ArrayData[row];
                            element.ArrayData[row] = swap;
                        }
                    }

                    RebuildNode();

                    hkUndoSystem.EndGroup("Move Array Element Up in Custom Node");

                    FillGrid();

                    theGrid.MoveToCell(0, row - 1, true);
                }
            }
        }
        /// <summary>
        /// Swaps row with row + 1 in the same way as moving up, then follows the element down.
        /// </summary>
        private void moveDownButton_Click(object sender, EventArgs e)
        {
            StackElement st = StackTop;

            if (theGrid.CurrentCell != null)
            {
                int row = theGrid.CurrentCell.RowIndex;

                if (row >= 0 && row < st.ArrayData.Count - 1)
                {
                    hkUndoSystem.BeginGroup("Move Array Element Down in Custom Node");

                    RebuildUnhookVars();

                    for (int i = 0; i < m_theStack.Count; i++)
                    {
                        StackElement element = m_theStack[i];

                        if (element != null && element.ArrayData != null && row < element.ArrayData.Count - 1)
                        {
                            object swap = element.ArrayData[row + 1];
                            element.ArrayData[row + 1] = element.ArrayData[row];
                            element.ArrayData[row] = swap;
                        }
                    }

                    RebuildNode();

                    hkUndoSystem.EndGroup("Move Array Element Down in Custom Node");

                    FillGrid();

                    theGrid.MoveToCell(0, row + 1, true);
                }
            }
        }





        /// <summary>
        /// Orders event entries by their m_time value; both arguments must be parameter lists
        /// holding an m_time float.
        /// </summary>
        private class eventTriggerTimeComparer : System.Collections.Generic.IComparer<object>
        {
            public int Compare(object xobj, object yobj)
            {
                hkCustomParameterList cplx = xobj as hkCustomParameterList;
                hkCustomParameterList cply = yobj as hkCustomParameterList;

                int idxx = cplx.Names.IndexOf("m_time");
                float x = (float)(cplx.Values[idxx]);

                int idxy = cply.Names.IndexOf("m_time");
                float y = (float)(cply.Values[idxy]);

                if (x < y)
                {
                    return -1;
                }
                if (x > y)
                {
                    return 1;
                }

                return 0;
            }
        }



        /// <summary>
        /// Orders curve points by ascending time.
        /// </summary>
        private class floatCurvePointComparer : System.Collections.Generic.IComparer<hkFloatCurvePoint>
        {
            public int Compare(hkFloatCurvePoint x, hkFloatCurvePoint y)
            {
                if (x.Time < y.Time)
                {
                    return -1;
                }
                if (x.Time > y.Time)
                {
                    return 1;
                }

                return 0;
            }
        }




        /// <summary>
        /// Imports cached event triggers into each selected node's first event sequence. Yes merges
        /// by appending after the existing events, No replaces them, Cancel aborts. The cache
        /// arrives by sending CacheEventsRequest with a temporary sequence, which is then removed
        /// from its file's references. With 3 existing events and 2 imported, merging writes
        /// indexes 3 and 4 and replacing writes 0 and 1; the array is then sorted by time.
        /// </summary>
        private void loadEventsButton_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("Merge with existing sequence event data?", "Confirm Event Import", MessageBoxButtons.YesNoCancel);

            if (dr == DialogResult.Cancel)
            {
                return;
            }

            bool addnew = (dr == DialogResult.Yes);
            bool clear = !addnew;

            hkUndoSystem.BeginGroup("Load Events from Cache into Custom Node");

            Cursor.Current = Cursors.WaitCursor;

            hkSequence newSequence = hkDataStore.CreateObject(typeof(hkSequence), GetParentFile(), 1) as hkSequence;

            hkMessagePump.Send(this, "CacheEventsRequest", newSequence, "", "");

            // just to make sure not sticking around in the search path
            newSequence.ParentFile.ClearRefs();



            List<hkEventTrigger> eventTriggers = newSequence.EventTriggers.DerefAllToList();

            Cursor.Current = Cursors.Arrow;

            if (eventTriggers.Count > 0)
            {
                // Only the first trigger's event is checked for coming from this file, and the
                // undo group is closed before the error message.
                if (eventTriggers[0].Event.QuickDeref(0).ParentFile.QuickDeref(0) != GetParentFile())
                {
                    hkUndoSystem.EndGroup("Load Events from Cache into Custom Node");

                    MessageBox.Show("You may only import events or variable curves that were created in the same file.", "Sequence Import Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }



            List<hkBaseNode> baseNodes = GetBaseNodes();

            foreach (hkBaseNode baseNode in baseNodes)
            {
                hkICustomNode customNode = baseNode as hkICustomNode;

                if (customNode != null)
                {
                    hkList<object> eventArray = hkCustomNodeUtils.GetArray(customNode, "m_eventSequencedData:0/m_events");

                    if (clear && eventArray != null)
                    {
                        hkCustomNodeUtils.ClearArray(customNode, "m_eventSequencedData:0/m_events");
                    }

                    int startingIdx = 0;

                    if (addnew && eventArray != null)
                    {
                        startingIdx = eventArray.Count;
                    }

                    for (int j = 0; j < eventTriggers.Count; j++)
                    {
                        hkEvent ev = eventTriggers[j].Event.QuickDeref(0);

                        hkRefMaker<hkEvent> newEv = new hkRefMaker<hkEvent>();

                        hkCustomNodeUtils.SetLeafValue(customNode, "m_eventSequencedData:0/m_events:" + (startingIdx + j) + "/m_event/m_id", newEv);
                        if (ev != null)
                        {
                            newEv.AddRef(ev.ParentNodes);
                        }


                        // The temporary trigger's ref is cleared once the new ref has taken its
                        // target.
                        eventTriggers[j].Event.ClearRefs();

                        hkCustomNodeUtils.SetLeafValue(customNode, "m_eventSequencedData:0/m_events:" + (startingIdx + j) + "/m_time", eventTriggers[j].Time);
                    }




                    eventArray = hkCustomNodeUtils.GetArray(customNode, "m_eventSequencedData:0/m_events");
                    if (eventArray != null)
                    {
                        // sort by time
                        eventArray.Sort(new eventTriggerTimeComparer());
                    }
                }
            }


            RebuildNode();
            PopulateFromStoredPosition();
            hkUndoSystem.EndGroup("Load Events from Cache into Custom Node");





            if (eventTriggers.Count > 0)
            {
                string message = "Imported " + eventTriggers.Count + " event";
                if (eventTriggers.Count > 1)
                {
                    message += "s";
                }
                if (baseNodes.Count > 1)
                {
                    message += " into " + baseNodes.Count + " Sequence Modifiers";
                }
                message += ".";

                MessageBox.Show(message, "Import Results");
            }
        }

        /// <summary>
        /// Imports cached variable curves into m_realVariableSequencedData. The temporary sequence
        /// is built with undo disabled. Curves from other files, flat curves and non-real variables
        /// are dropped before the user picks which ones to import.
        /// </summary>
        private void loadVariablesButton_Click(object sender, EventArgs e)
        {
            bool oldUndo = hkUndoSystem.Enable(false);

            Cursor.Current = Cursors.WaitCursor;

            hkSequence newSequence = hkDataStore.CreateObject(typeof(hkSequence), GetParentFile(), 1) as hkSequence;

            hkMessagePump.Send(this, "CacheVariablesRequest", newSequence, null, "");

            // just to make sure not sticking around in the search path
            newSequence.ParentFile.ClearRefs();

            List<hkFloatCurve> variableCurves = newSequence.FloatCurves.DerefAllToList();


            hkUndoSystem.Enable(oldUndo);

            bool foundFromOtherFile = false;

            for (int i = variableCurves.Count - 1; i >= 0; i--)
            {
                hkFloatCurve curve = variableCurves[i];

                if (curve.Variable.QuickDeref(0).ParentFile.QuickDeref(0) != GetParentFile())
                {
                    variableCurves.RemoveAt(i);
                    foundFromOtherFile = true;
                }
                else
                {
                    // skip flat curves
                    if (curve.CurvePoints.RefCount == 2)
                    {
                        hkFloatCurvePoint first = curve.CurvePoints.QuickDeref(0);
                        hkFloatCurvePoint second = curve.CurvePoints.QuickDeref(1);
                        // Flat means exactly two points, the first at time 0 and both with the
                        // same value.
                        if (first != null && second != null && first.Time == 0.0f && second.Value == first.Value)
                        {
                            variableCurves.RemoveAt(i);
                            continue;
                        }
                    }

                    hkFloatVariable variable = curve.Variable.QuickDeref(0);
                    if (variable != null && variable.VariableType != hkVariableTypeEnum.VARIABLE_TYPE_REAL)
                    {
                        variableCurves.RemoveAt(i);
                    }
                }
            }

            Cursor.Current = Cursors.Arrow;

            if (variableCurves.Count == 0)
            {
                if (foundFromOtherFile)
                {
                    MessageBox.Show("You may only import events or variable curves that were created in the same file.", "Sequence Import Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                MessageBox.Show("There are no variables available to import.", "Sequence Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (foundFromOtherFile)
            {
                MessageBox.Show("Some of the modified variables were from other files.  These will be ignored.", "Sequence Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            hkSelectObjectsForm form = new hkSelectObjectsForm("Select Variables to Import",
                false, true, false, hkClassEnum.hkbGenerator, null);

            List<hkIRefFileItem> items = new List<hkIRefFileItem>();

            for (int i = 0; i < variableCurves.Count; i++)
            {
                hkFloatCurve curve = variableCurves[i];

                items.Add(curve.Variable.QuickDeref(0));
            }

            items.Sort(new hkIRefFileItemComparer());

            hkSelectObjectsForm.AppendList(form.TargetList, items);

            DialogResult dr = form.ShowDialog();

            if (dr == DialogResult.OK)
            {
                hkUndoSystem.BeginGroup("Load Variables from Cache into Custom Node");

                // now import!

                List<string> selectedNames = new List<string>();

                foreach (hkIRefBase newRef in form.NewSelectionTargets)
                {
                    selectedNames.Add(newRef.OwnerName);
                }

                List<hkBaseNode> baseNodes = GetBaseNodes();

                foreach (hkBaseNode baseNode in baseNodes)
                {
                    hkICustomNode customNode = baseNode as hkICustomNode;

                    if (customNode != null)
                    {
                        // look through the arrays... to find the index for matches...
                        List<string> variableIndices = new List<string>();
                        List<int> variableIndexIdxs = new List<int>();

                        // Maps each variable name to the first array entry that references it, so
                        // a selected curve overwrites that entry's samples, while a curve with no
                        // entry appends a new one at the end.
                        hkList<object> varcurvearray = hkCustomNodeUtils.GetArray(customNode, "m_realVariableSequencedData");
                        if (varcurvearray != null)
                        {
                            for (int i = 0; i < varcurvearray.Count; i++)
                            {
                                hkCustomParameterList varcurve = varcurvearray[i] as hkCustomParameterList;

                                if (varcurve != null)
                                {
                                    hkRefMaker<hkBaseNode> value = varcurve.GetValue("m_variableIndex") as hkRefMaker<hkBaseNode>;

                                    if (value != null)
                                    {
                                        hkFloatVariable r = value.QuickDeref(0) as hkFloatVariable;
                                        if (r != null)
                                        {
                                            if (!variableIndices.Contains(r.Name))
                                            {
                                                variableIndices.Add(r.Name);
                                                variableIndexIdxs.Add(i);
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        for (int i = 0; i < variableCurves.Count; i++)
                        {
                            hkFloatVariable variable = variableCurves[i].Variable.QuickDeref(0);
                            if (variable != null)
                            {
                                if (selectedNames.Contains(variable.Name))
                                {
                                    if (variableIndices.Contains(variable.Name))
                                    {
                                        int matchedVarCurveIdx = variableIndexIdxs[variableIndices.IndexOf(variable.Name)];

                                        hkCustomNodeUtils.ClearArray(customNode, "m_realVariableSequencedData:" + matchedVarCurveIdx + "/m_samples");

                                        List<hkFloatCurvePoint> points = variableCurves[i].CurvePoints.DerefAllToList();

                                        points.Sort(new floatCurvePointComparer());

                                        for (int j = 0; j < points.Count; j++)
                                        {
                                            hkCustomNodeUtils.SetLeafValue(customNode, "m_realVariableSequencedData:" + matchedVarCurveIdx + "/m_samples:" + j + "/m_time", points[j].Time);
                                            hkCustomNodeUtils.SetLeafValue(customNode, "m_realVariableSequencedData:" + matchedVarCurveIdx + "/m_samples:" + j + "/m_value", points[j].Value);
                                        }
                                    }
                                    else
                                    {
                                        // we're doing a new sampling...

                                        int arrayCountBefore = hkCustomNodeUtils.GetArrayLength(customNode, "m_realVariableSequencedData");
                                        // A negative length is treated as an empty array.
                                        if (arrayCountBefore < 0)
                                        {
                                            arrayCountBefore = 0;
                                        }

                                        hkRefMaker<hkBaseNode> newRef = new hkRefMaker<hkBaseNode>();

                                        hkCustomNodeUtils.SetLeafValue(customNode, "m_realVariableSequencedData:" + arrayCountBefore + "/m_variableIndex", newRef);
                                        newRef.AddRef(variableCurves[i].Variable.QuickDeref(0).ParentNodes);

                                        // just to make sure not sticking around in the search path
                                        variableCurves[i].Variable.ClearRefs();


                                        List<hkFloatCurvePoint> points = variableCurves[i].CurvePoints.DerefAllToList();

                                        points.Sort(new floatCurvePointComparer());

                                        for (int j = 0; j < points.Count; j++)
                                        {
                                            hkCustomNodeUtils.SetLeafValue(customNode, "m_realVariableSequencedData:" + arrayCountBefore + "/m_samples:" + j + "/m_time", points[j].Time);
                                            hkCustomNodeUtils.SetLeafValue(customNode, "m_realVariableSequencedData:" + arrayCountBefore + "/m_samples:" + j + "/m_value", points[j].Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                RebuildNode();
                PopulateFromStoredPosition();

                hkUndoSystem.EndGroup("Load Variables from Cache into Custom Node");


                if (variableCurves.Count > 0)
                {
                    string message = "Imported " + variableCurves.Count + " variable curve";
                    if (variableCurves.Count > 1)
                    {
                        message += "s";
                    }
                    if (baseNodes.Count > 1)
                    {
                        message += " into " + baseNodes.Count + " Sequence Modifiers";
                    }
                    message += ".";

                    MessageBox.Show(message, "Import Results");
                }
            }

            form.Dispose();
        }



        /// <summary>
        /// Splits the width minus the dummy scroll bar 35/25/12.5/27.5 percent across the four
        /// columns, e.g. 400 pixels give 140, 100, 50 and 110. Widths are assigned only when they
        /// change.
        /// </summary>
        private void theGrid_SizeChanged(object sender, EventArgs e)
        {
            if (theGrid.Columns.Count == 4)
            {
                int w0size = (int)((theGrid.Width - theGrid.DummyScrollBarWidth) * 0.35f);
                int w1size = (int)((theGrid.Width - theGrid.DummyScrollBarWidth) * 0.25f);
                int w2size = (int)((theGrid.Width - theGrid.DummyScrollBarWidth) * 0.125f);
                int w3size = (int)((theGrid.Width - theGrid.DummyScrollBarWidth) * 0.275f);

                if (theGrid.Columns[0].Width != w0size)
                {
                    theGrid.Columns[0].Width = w0size;
                }
                if (theGrid.Columns[1].Width != w1size)
                {
                    theGrid.Columns[1].Width = w1size;
                }
                if (theGrid.Columns[2].Width != w2size)
                {
                    theGrid.Columns[2].Width = w2size;
                }
                if (theGrid.Columns[3].Width != w3size)
                {
                    theGrid.Columns[3].Width = w3size;
                }

                theGrid.Invalidate();
            }
        }




        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Designer layout: a top panel with the type combo and the Editing label, a strip with the
        /// parent button and the array and import buttons, and the four-column grid filling the
        /// rest. The hidden quaternionBitmapResourceButton serves as the image source for the
        /// per-row quaternion and vector buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hkCustomNodeEditorPanel));
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.label1 = new System.Windows.Forms.Label();
            this.theComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.showParentPropertiesButton = new System.Windows.Forms.Button();
            this.addElementButton = new System.Windows.Forms.Button();
            this.removeElementButton = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.quaternionBitmapResourceButton = new System.Windows.Forms.Button();
            this.editingTextBox = new CustomControls.hkLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.moveDownButton = new System.Windows.Forms.Button();
            this.loadEventsButton = new System.Windows.Forms.Button();
            this.loadVariablesButton = new System.Windows.Forms.Button();
            this.resizeButton = new System.Windows.Forms.Button();
            this.moveUpButton = new System.Windows.Forms.Button();
            this.theToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.theGrid = new CustomControls.hkDataGridView();
            this.PropertyColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.theGrid)).BeginInit();
            this.panel7.SuspendLayout();
            this.panel6.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Type:";
            // 
            // theComboBox
            // 
            this.theComboBox.DropDownHeight = 175;
            this.theComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.theComboBox.FormattingEnabled = true;
            this.theComboBox.IntegralHeight = false;
            this.theComboBox.Location = new System.Drawing.Point(64, 6);
            this.theComboBox.Name = "theComboBox";
            this.theComboBox.Size = new System.Drawing.Size(293, 21);
            this.theComboBox.TabIndex = 3;
            this.theComboBox.TabStop = false;
            this.theComboBox.SelectionChangeCommitted += new System.EventHandler(this.theComboBox_SelectionChangeCommitted);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Editing:";
            // 
            // showParentPropertiesButton
            // 
            this.showParentPropertiesButton.FlatAppearance.BorderSize = 0;
            this.showParentPropertiesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.showParentPropertiesButton.Image = ((System.Drawing.Image)(resources.GetObject("showParentPropertiesButton.Image")));
            this.showParentPropertiesButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.showParentPropertiesButton.Location = new System.Drawing.Point(-2, 5);
            this.showParentPropertiesButton.Name = "showParentPropertiesButton";
            this.showParentPropertiesButton.Size = new System.Drawing.Size(151, 22);
            this.showParentPropertiesButton.TabIndex = 8;
            this.showParentPropertiesButton.Text = "Show Parent Properties";
            this.showParentPropertiesButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.showParentPropertiesButton.UseVisualStyleBackColor = true;
            this.showParentPropertiesButton.Click += new System.EventHandler(this.showParentPropertiesButton_Click);
            // 
            // addElementButton
            // 
            this.addElementButton.FlatAppearance.BorderSize = 0;
            this.addElementButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addElementButton.Image = ((System.Drawing.Image)(resources.GetObject("addElementButton.Image")));
            this.addElementButton.Location = new System.Drawing.Point(68, 2);
            this.addElementButton.Name = "addElementButton";
            this.addElementButton.Size = new System.Drawing.Size(26, 22);
            this.addElementButton.TabIndex = 9;
            this.theToolTip.SetToolTip(this.addElementButton, "Add Array Element");
            this.addElementButton.UseVisualStyleBackColor = true;
            this.addElementButton.Click += new System.EventHandler(this.addElementButton_Click);
            // 
            // removeElementButton
            // 
            this.removeElementButton.FlatAppearance.BorderSize = 0;
            this.removeElementButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.removeElementButton.Image = ((System.Drawing.Image)(resources.GetObject("removeElementButton.Image")));
            this.removeElementButton.Location = new System.Drawing.Point(100, 2);
            this.removeElementButton.Name = "removeElementButton";
            this.removeElementButton.Size = new System.Drawing.Size(26, 22);
            this.removeElementButton.TabIndex = 10;
            this.theToolTip.SetToolTip(this.removeElementButton, "Delete Array Element");
            this.removeElementButton.UseVisualStyleBackColor = true;
            this.removeElementButton.Click += new System.EventHandler(this.removeElementButton_Click);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.quaternionBitmapResourceButton);
            this.panel4.Controls.Add(this.label1);
            this.panel4.Controls.Add(this.theComboBox);
            this.panel4.Controls.Add(this.label2);
            this.panel4.Controls.Add(this.editingTextBox);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(897, 60);
            this.panel4.TabIndex = 14;
            // 
            // quaternionBitmapResourceButton
            // 
            this.quaternionBitmapResourceButton.FlatAppearance.BorderSize = 0;
            this.quaternionBitmapResourceButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.quaternionBitmapResourceButton.Image = ((System.Drawing.Image)(resources.GetObject("quaternionBitmapResourceButton.Image")));
            this.quaternionBitmapResourceButton.Location = new System.Drawing.Point(650, 17);
            this.quaternionBitmapResourceButton.Name = "quaternionBitmapResourceButton";
            this.quaternionBitmapResourceButton.Size = new System.Drawing.Size(33, 33);
            this.quaternionBitmapResourceButton.TabIndex = 16;
            this.quaternionBitmapResourceButton.TabStop = false;
            this.quaternionBitmapResourceButton.UseVisualStyleBackColor = true;
            this.quaternionBitmapResourceButton.Visible = false;
            // 
            // editingTextBox
            // 
            this.editingTextBox.BorderColor = System.Drawing.Color.DarkGray;
            this.editingTextBox.Location = new System.Drawing.Point(64, 35);
            this.editingTextBox.Name = "editingTextBox";
            this.editingTextBox.Padding = new System.Windows.Forms.Padding(2);
            this.editingTextBox.Size = new System.Drawing.Size(484, 21);
            this.editingTextBox.TabIndex = 7;
            this.editingTextBox.Text = "Top Level";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.moveDownButton);
            this.panel1.Controls.Add(this.addElementButton);
            this.panel1.Controls.Add(this.loadEventsButton);
            this.panel1.Controls.Add(this.removeElementButton);
            this.panel1.Controls.Add(this.loadVariablesButton);
            this.panel1.Controls.Add(this.resizeButton);
            this.panel1.Controls.Add(this.moveUpButton);
            this.panel1.Location = new System.Drawing.Point(620, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(227, 26);
            this.panel1.TabIndex = 17;
            // 
            // moveDownButton
            // 
            this.moveDownButton.FlatAppearance.BorderSize = 0;
            this.moveDownButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.moveDownButton.Image = ((System.Drawing.Image)(resources.GetObject("moveDownButton.Image")));
            this.moveDownButton.Location = new System.Drawing.Point(164, 2);
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Size = new System.Drawing.Size(26, 22);
            this.moveDownButton.TabIndex = 12;
            this.theToolTip.SetToolTip(this.moveDownButton, "Move Array Element Down");
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
            // 
            // loadEventsButton
            // 
            this.loadEventsButton.FlatAppearance.BorderSize = 0;
            this.loadEventsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.loadEventsButton.Image = ((System.Drawing.Image)(resources.GetObject("loadEventsButton.Image")));
            this.loadEventsButton.Location = new System.Drawing.Point(5, 2);
            this.loadEventsButton.Name = "loadEventsButton";
            this.loadEventsButton.Size = new System.Drawing.Size(26, 22);
            this.loadEventsButton.TabIndex = 15;
            this.theToolTip.SetToolTip(this.loadEventsButton, "Import Events from Cache");
            this.loadEventsButton.UseVisualStyleBackColor = true;
            this.loadEventsButton.Click += new System.EventHandler(this.loadEventsButton_Click);
            // 
            // loadVariablesButton
            // 
            this.loadVariablesButton.FlatAppearance.BorderSize = 0;
            this.loadVariablesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.loadVariablesButton.Image = ((System.Drawing.Image)(resources.GetObject("loadVariablesButton.Image")));
            this.loadVariablesButton.Location = new System.Drawing.Point(37, 2);
            this.loadVariablesButton.Name = "loadVariablesButton";
            this.loadVariablesButton.Size = new System.Drawing.Size(26, 22);
            this.loadVariablesButton.TabIndex = 14;
            this.theToolTip.SetToolTip(this.loadVariablesButton, "Import Variable Curves from Cache");
            this.loadVariablesButton.UseVisualStyleBackColor = true;
            this.loadVariablesButton.Click += new System.EventHandler(this.loadVariablesButton_Click);
            // 
            // resizeButton
            // 
            this.resizeButton.FlatAppearance.BorderSize = 0;
            this.resizeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.resizeButton.Image = ((System.Drawing.Image)(resources.GetObject("resizeButton.Image")));
            this.resizeButton.Location = new System.Drawing.Point(196, 1);
            this.resizeButton.Name = "resizeButton";
            this.resizeButton.Size = new System.Drawing.Size(26, 22);
            this.resizeButton.TabIndex = 11;
            this.theToolTip.SetToolTip(this.resizeButton, "Resize Array to match Bone Count");
            this.resizeButton.UseVisualStyleBackColor = true;
            this.resizeButton.Click += new System.EventHandler(this.resizeButton_Click);
            // 
            // moveUpButton
            // 
            this.moveUpButton.FlatAppearance.BorderSize = 0;
            this.moveUpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.moveUpButton.Image = ((System.Drawing.Image)(resources.GetObject("moveUpButton.Image")));
            this.moveUpButton.Location = new System.Drawing.Point(132, 2);
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Size = new System.Drawing.Size(26, 22);
            this.moveUpButton.TabIndex = 13;
            this.theToolTip.SetToolTip(this.moveUpButton, "Move Array Element Up");
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
            // 
            // theGrid
            // 
            this.theGrid.AllowUserToAddRows = false;
            this.theGrid.AllowUserToDeleteRows = false;
            this.theGrid.AllowUserToResizeColumns = false;
            this.theGrid.AllowUserToResizeRows = false;
            this.theGrid.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(155)))), ((int)(((byte)(155)))));
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.theGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.theGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.theGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PropertyColumn,
            this.TypeColumn,
            this.ValueTypeColumn,
            this.ValueColumn});
            this.theGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.theGrid.EnableHeadersVisualStyles = false;
            this.theGrid.FixLastColumnOnFirstShow = true;
            this.theGrid.Location = new System.Drawing.Point(0, 0);
            this.theGrid.MultiSelect = false;
            this.theGrid.Name = "theGrid";
            this.theGrid.RowHeadersVisible = false;
            this.theGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.theGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.theGrid.Size = new System.Drawing.Size(850, 149);
            this.theGrid.TabIndex = 5;
            this.theGrid.UseDummyScrollbar = true;
            this.theGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.theGrid_CellDoubleClick);
            this.theGrid.SizeChanged += new System.EventHandler(this.theGrid_SizeChanged);
            // 
            // PropertyColumn
            // 
            this.PropertyColumn.HeaderText = "Property";
            this.PropertyColumn.Name = "PropertyColumn";
            this.PropertyColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.PropertyColumn.Width = 235;
            // 
            // TypeColumn
            // 
            this.TypeColumn.HeaderText = "Type";
            this.TypeColumn.Name = "TypeColumn";
            this.TypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.TypeColumn.Width = 160;
            // 
            // ValueTypeColumn
            // 
            this.ValueTypeColumn.HeaderText = "Value Type";
            this.ValueTypeColumn.Name = "ValueTypeColumn";
            this.ValueTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ValueTypeColumn.Width = 85;
            // 
            // ValueColumn
            // 
            this.ValueColumn.HeaderText = "Value";
            this.ValueColumn.Name = "ValueColumn";
            this.ValueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 60);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(9, 189);
            this.panel2.TabIndex = 141;
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(9, 240);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(879, 9);
            this.panel3.TabIndex = 142;
            // 
            // panel5
            // 
            this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel5.Location = new System.Drawing.Point(888, 60);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(9, 189);
            this.panel5.TabIndex = 143;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.panel1);
            this.panel7.Controls.Add(this.showParentPropertiesButton);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(9, 60);
            this.panel7.MaximumSize = new System.Drawing.Size(850, 200);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(850, 31);
            this.panel7.TabIndex = 145;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.theGrid);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(9, 91);
            this.panel6.MaximumSize = new System.Drawing.Size(850, 1000);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(850, 149);
            this.panel6.TabIndex = 146;
            // 
            // hkCustomNodeEditorPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.Controls.Add(this.panel6);
            this.Controls.Add(this.panel7);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel4);
            this.Name = "hkCustomNodeEditorPanel";
            this.Size = new System.Drawing.Size(897, 249);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.theGrid)).EndInit();
            this.panel7.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.ResumeLayout(false);

		}
	}

}
