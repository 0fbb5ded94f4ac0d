// Stand-in for the host tool's common dialogs (namespace CommonDialogs): object and bone pickers, the text editor and the vector4/quaternion editors.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using HavokManaged;
using LanroRen;

namespace CommonDialogs
{
    /// <summary>
    /// A dialog with an OK and a Cancel button under its content.
    /// </summary>
    public class hkOkCancelForm : Form
    {
        public hkOkCancelForm()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 32;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            StartPosition = FormStartPosition.CenterParent;
        }
    }

    /// <summary>
    /// Lists TargetList (less IgnoreList), with "(none)" first when allowed, and preselects
    /// OldSelectionTargets; OK leaves the picked targets in NewSelectionTargets.
    /// </summary>
    public class hkSelectObjectsForm : hkOkCancelForm
    {
        public List<hkIRefBase> TargetList = new List<hkIRefBase>();
        public List<hkIRefBase> OldSelectionTargets = new List<hkIRefBase>();
        public List<hkIRefBase> IgnoreList = new List<hkIRefBase>();
        public List<hkIRefBase> NewSelectionTargets = new List<hkIRefBase>();

        public hkVariableTypeEnum NewVarSubType;
        public hkCharacterPropertyTypeEnum NewCharPropSubType;
        public string NewClassSuperType;
        public bool DisplayVariableTypes;

        public ListBox ItemList = new ListBox();

        private bool m_allowNone;
        private List<hkIRefBase> m_shown = new List<hkIRefBase>();

        public hkSelectObjectsForm(string title, bool allowNone, bool multiSelect, bool allowNew, hkClassEnum classEnum, hkRefFile file)
        {
            Text = title;
            m_allowNone = allowNone;
            ItemList.Dock = DockStyle.Fill;
            ItemList.SelectionMode = multiSelect ? SelectionMode.MultiExtended : SelectionMode.One;
            ItemList.DoubleClick += delegate { DialogResult = DialogResult.OK; };
            Controls.Add(ItemList);
            ItemList.BringToFront();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (m_allowNone)
            {
                m_shown.Add(null);
                ItemList.Items.Add("(none)");
            }
            foreach (hkIRefBase target in TargetList)
            {
                if (!IgnoreList.Contains(target))
                {
                    hkFloatVariable variable = target.OwnerObj as hkFloatVariable;
                    m_shown.Add(target);
                    ItemList.Items.Add(DisplayVariableTypes && variable != null ? target.OwnerName + " (" + variable.VariableType + ")" : target.OwnerName);
                    if (OldSelectionTargets.Contains(target))
                    {
                        ItemList.SelectedIndices.Add(m_shown.Count - 1);
                    }
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            NewSelectionTargets.Clear();
            foreach (int i in ItemList.SelectedIndices)
            {
                if (m_shown[i] != null)
                {
                    NewSelectionTargets.Add(m_shown[i]);
                }
            }
            base.OnFormClosing(e);
        }

        public static void AppendList(List<hkIRefBase> list, List<hkIRefFileItem> items)
        {
            foreach (hkIRefFileItem item in items)
            {
                list.Add(item.ParentNodes);
            }
        }

        /// <summary>
        /// Appends the targets of a ref.
        /// </summary>
        public static void AppendList(List<hkIRefBase> list, hkIRefBase theRef)
        {
            for (int i = 0; i < theRef.RefCount; i++)
            {
                list.Add(theRef.GetRef(i));
            }
        }

        /// <summary>
        /// The targets that already lead back to node, so that choosing them would make a cycle.
        /// </summary>
        public static List<hkIRefBase> GetCircularDependencies(hkBaseNode node, List<hkIRefBase> targets)
        {
            List<hkIRefBase> circular = new List<hkIRefBase>();
            foreach (hkIRefBase target in targets)
            {
                hkBaseNode candidate = target.OwnerObj as hkBaseNode;
                if (candidate != null && hkDataStore.Reaches(candidate, node))
                {
                    circular.Add(target);
                }
            }
            return circular;
        }
    }

    /// <summary>
    /// Picks one of the current character's bones or ragdoll bones by index.
    /// </summary>
    public class hkSelectBoneForm : hkOkCancelForm
    {
        public ListBox BoneList = new ListBox();

        private hkSelectBoneForm(bool ragdoll, int current)
        {
            Text = ragdoll ? "Select Ragdoll Bone" : "Select Bone";
            BoneList.Dock = DockStyle.Fill;
            Controls.Add(BoneList);
            BoneList.BringToFront();
            hkBoneInfoConsolidator bones = new hkBoneInfoConsolidator();
            hkCharacter character = hkDataStore.CurrentCharacter.QuickDeref(0);
            if (character != null && (!ragdoll || character.RagdollInstance != null) && bones.Init(character, ragdoll, true))
            {
                for (int i = 0; i < bones.RawList.Count; i++)
                {
                    BoneList.Items.Add(i + "  -  " + bones.RawList[i].Name);
                }
            }
            if (current >= 0 && current < BoneList.Items.Count)
            {
                BoneList.SelectedIndex = current;
            }
        }

        public static int DoSelectBoneForm(int current)
        {
            return Run(false, current);
        }

        public static int DoSelectRagdollBoneForm(int current)
        {
            return Run(true, current);
        }

        private static int Run(bool ragdoll, int current)
        {
            using (hkSelectBoneForm form = new hkSelectBoneForm(ragdoll, current))
            {
                if (form.ShowDialog() == DialogResult.OK && form.BoneList.SelectedIndex >= 0)
                {
                    return form.BoneList.SelectedIndex;
                }
            }
            return current;
        }
    }

    public class hkTextEditor : hkOkCancelForm
    {
        public TextBox Editor = new TextBox();

        public hkTextEditor(bool readOnly)
        {
            Editor.Multiline = true;
            Editor.AcceptsReturn = true;
            Editor.ReadOnly = readOnly;
            Editor.Dock = DockStyle.Fill;
            Controls.Add(Editor);
            Editor.BringToFront();
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public string TextBoxText
        {
            get { return Editor.Text; }
            set { Editor.Text = value; }
        }
    }

    /// <summary>
    /// Edits x, y, z and w; returns them on OK and an empty array on Cancel.
    /// </summary>
    public class hkVector4EditorForm : hkOkCancelForm
    {
        public NumericUpDown[] Fields = new NumericUpDown[4];

        public hkVector4EditorForm()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Fill;
            for (int i = 0; i < 4; i++)
            {
                Fields[i] = new NumericUpDown();
                Fields[i].DecimalPlaces = 3;
                Fields[i].Minimum = -99999;
                Fields[i].Maximum = 99999;
                panel.Controls.Add(Fields[i]);
            }
            Controls.Add(panel);
            panel.BringToFront();
        }

        protected static double[] Run(hkVector4EditorForm form, string title, float x, float y, float z, float w)
        {
            form.Text = title;
            float[] values = { x, y, z, w };
            for (int i = 0; i < 4; i++)
            {
                form.Fields[i].Value = (decimal)values[i];
            }
            double[] results = new double[0];
            if (form.ShowDialog() == DialogResult.OK)
            {
                results = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    results[i] = (double)form.Fields[i].Value;
                }
            }
            form.Dispose();
            return results;
        }

        public static double[] RunVector4Editor(float x, float y, float z, float w)
        {
            return Run(new hkVector4EditorForm(), "Vector4 Editor", x, y, z, w);
        }
    }

    public class hkQuaternionEditorForm : hkVector4EditorForm
    {
        public static double[] RunQuaternionEditor(float x, float y, float z, float w)
        {
            return Run(new hkQuaternionEditorForm(), "Quaternion Editor", x, y, z, w);
        }
    }
}
