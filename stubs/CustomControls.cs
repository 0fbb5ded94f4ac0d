// Stand-in for the host tool's custom controls library (namespace CustomControls): the grid that hosts cell controls, the spinner, ellipsis boxes and the object picker box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CommonDialogs;
using HavokManaged;

namespace CustomControls
{
    /// <summary>
    /// A grid that places one control over each cell that has one, and keeps it there on scroll
    /// and resize.
    /// </summary>
    public class hkDataGridView : DataGridView
    {
        private Dictionary<Point, Control> m_controls = new Dictionary<Point, Control>();
        private Dictionary<Control, DockStyle> m_docks = new Dictionary<Control, DockStyle>();
        private Dictionary<Control, int> m_widths = new Dictionary<Control, int>();
        private List<Control> m_hidden = new List<Control>();

        public int DummyScrollBarWidth { get { return UseDummyScrollbar ? SystemInformation.VerticalScrollBarWidth : 0; } }
        public bool FixLastColumnOnFirstShow { get; set; }
        public bool UseDummyScrollbar { get; set; }

        public void AddControl(Control c, int col, int row)
        {
            Point cell = new Point(col, row);
            if (m_controls.ContainsKey(cell))
            {
                Controls.Remove(m_controls[cell]);
            }
            m_controls[cell] = c;
            m_widths[c] = c.Width;
            Controls.Add(c);
            PlaceControl(cell, c);
        }

        public Control GetControl(int col, int row)
        {
            Control c;
            return m_controls.TryGetValue(new Point(col, row), out c) ? c : null;
        }

        public void HideControl(int col, int row, bool hide)
        {
            Control c = GetControl(col, row);
            if (c != null)
            {
                m_hidden.Remove(c);
                if (hide)
                {
                    m_hidden.Add(c);
                }
                PlaceControl(new Point(col, row), c);
            }
        }

        public void EnableDock(Control c, DockStyle dock)
        {
            m_docks[c] = dock;
            PlaceControls();
        }

        public void MoveToCell(int col, int row, bool select)
        {
            if (row >= 0 && row < RowCount)
            {
                CurrentCell = this[col, row];
            }
        }

        public void ClearAll()
        {
            foreach (Control c in m_controls.Values)
            {
                Controls.Remove(c);
            }
            m_controls.Clear();
            m_docks.Clear();
            m_widths.Clear();
            m_hidden.Clear();
            Rows.Clear();
        }

        /// <summary>
        /// Makes the row whose name (column 0) is propName the current one.
        /// </summary>
        public void SelectProperty(string propName)
        {
            for (int row = 0; row < RowCount; row++)
            {
                if (propName.Equals(this[0, row].Value))
                {
                    MoveToCell(0, row, true);
                    return;
                }
            }
        }

        private void PlaceControls()
        {
            foreach (KeyValuePair<Point, Control> pair in m_controls)
            {
                PlaceControl(pair.Key, pair.Value);
            }
        }

        private void PlaceControl(Point cell, Control c)
        {
            Rectangle r = cell.Y < RowCount ? GetCellDisplayRectangle(cell.X, cell.Y, false) : Rectangle.Empty;
            DockStyle dock;
            if (m_docks.TryGetValue(c, out dock) && dock == DockStyle.Right)
            {
                r = new Rectangle(r.Right - m_widths[c], r.Y, m_widths[c], r.Height);
            }
            c.Bounds = r;
            c.Visible = r.Height > 0 && !m_hidden.Contains(c);
        }

        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            PlaceControls();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            PlaceControls();
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceControls();
        }

        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
            PlaceControls();
        }
    }

    public class hkLabel : Label
    {
        public Color BorderColor { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }

    /// <summary>
    /// A number box limited to an absolute range. Spinning is true while a mouse button is held on
    /// its arrows; releasing it raises ValueChanged once more so listeners can close the gesture.
    /// </summary>
    public class hkSpinnerControl : NumericUpDown
    {
        public decimal DefaultValue { get; set; }
        public bool Spinning { get; private set; }

        public hkSpinnerControl()
        {
            foreach (Control c in Controls)
            {
                c.MouseDown += delegate { Spinning = true; };
                c.MouseUp += delegate { Spinning = false; OnValueChanged(EventArgs.Empty); };
            }
        }

        public void Init(decimal value, int decimals, decimal softmin, decimal softmax, decimal absmin, decimal absmax)
        {
            DecimalPlaces = decimals;
            SetRanges(softmin, softmax, absmin, absmax, true);
            Value = Math.Min(Math.Max(value, Minimum), Maximum);
        }

        public void Init(double value, int decimals, double softmin, double softmax, double absmin, double absmax)
        {
            Init((decimal)value, decimals, (decimal)softmin, (decimal)softmax, (decimal)absmin, (decimal)absmax);
        }

        /// <summary>
        /// The absolute range bounds the value; one step is a hundredth of the soft range, at
        /// least the smallest shown digit.
        /// </summary>
        public void SetRanges(decimal softmin, decimal softmax, decimal absmin, decimal absmax, bool clamp)
        {
            Minimum = absmin;
            Maximum = absmax;
            decimal smallest = 1m;
            for (int i = 0; i < DecimalPlaces; i++)
            {
                smallest /= 10m;
            }
            Increment = Math.Max(smallest, (softmax - softmin) / 100m);
        }

        public void SetRanges(double softmin, double softmax, double absmin, double absmax, bool clamp)
        {
            SetRanges((decimal)softmin, (decimal)softmax, (decimal)absmin, (decimal)absmax, clamp);
        }
    }

    /// <summary>
    /// A read-only text box with a "..." button on its right.
    /// </summary>
    public class hkEllipsisTextBox : UserControl
    {
        public TextBox ChildTextBox = new TextBox();
        public Button ChildButton = new Button();

        public hkEllipsisTextBox()
        {
            ChildTextBox.ReadOnly = true;
            ChildTextBox.Dock = DockStyle.Fill;
            ChildButton.Text = "...";
            ChildButton.Width = 25;
            ChildButton.Dock = DockStyle.Right;
            Controls.Add(ChildTextBox);
            Controls.Add(ChildButton);
        }
    }

    public class hkEditableEllipsisTextBox : hkEllipsisTextBox
    {
        public hkEditableEllipsisTextBox()
        {
            ChildTextBox.ReadOnly = false;
        }
    }

    public static class hkNameEditHelper
    {
        public static void ShowTargetNameInTextBox(TextBox textBox, hkIRefBase theRef, int idx, string what)
        {
            hkIRefBase target = theRef == null ? null : theRef.GetRef(idx);
            textBox.Text = target == null ? "(no " + what + ")" : target.OwnerName;
        }
    }

    /// <summary>
    /// Shows a ref's target; the button picks another from the file's items of the given type in
    /// the select dialog and changes the ref in place, in one undo group.
    /// </summary>
    public class hkObjectEllipsis : hkEllipsisTextBox
    {
        public delegate void Callback(hkObjectEllipsis ell, hkIRefBase theRef, int idx);
        public delegate void Callback2(hkObjectEllipsis ell, hkIRefBase theRef, int idx, List<hkIRefFileItem> items);

        public event Callback DataChangeCallback;
        public event Callback2 ListFilterCallback;

        public hkVariableTypeEnum NewVarSubType;
        public hkCharacterPropertyTypeEnum NewCharPropSubType;
        public bool DisplayVariableTypes;

        private hkIRefBase m_ref;
        private int m_idx;
        private string m_undoName;
        private Type m_itemType;
        private hkRefFile m_file;
        private hkClassEnum m_classEnum;
        private bool m_allowNone;
        private bool m_allowNew;
        private string m_title;

        public hkObjectEllipsis(hkIRefBase theRef, int idx, string undoName, Type itemType, object unused, hkRefFile file,
            hkClassEnum classEnum, bool allowNone, bool allowNew, string title)
        {
            m_ref = theRef;
            m_idx = idx;
            m_undoName = undoName;
            m_itemType = itemType;
            m_file = file;
            m_classEnum = classEnum;
            m_allowNone = allowNone;
            m_allowNew = allowNew;
            m_title = title;
            ChildButton.Click += new EventHandler(ChildButton_Click);
            hkNameEditHelper.ShowTargetNameInTextBox(ChildTextBox, m_ref, 0, title.Replace("Select ", ""));
        }

        private void ChildButton_Click(object sender, EventArgs e)
        {
            List<hkIRefFileItem> items = m_file.EnumItems(m_itemType, "", 1, -1);
            if (ListFilterCallback != null)
            {
                ListFilterCallback(this, m_ref, m_idx, items);
            }
            items.Sort(new hkIRefFileItemComparer());

            hkSelectObjectsForm form = new hkSelectObjectsForm(m_title, m_allowNone, false, m_allowNew, m_classEnum, m_file);
            form.NewVarSubType = NewVarSubType;
            form.NewCharPropSubType = NewCharPropSubType;
            form.DisplayVariableTypes = DisplayVariableTypes;
            hkSelectObjectsForm.AppendList(form.TargetList, items);
            hkSelectObjectsForm.AppendList(form.OldSelectionTargets, m_ref);

            if (form.ShowDialog() == DialogResult.OK)
            {
                hkUndoSystem.BeginGroup(m_undoName);
                m_ref.ClearRefs();
                if (form.NewSelectionTargets.Count > 0 && form.NewSelectionTargets[0] != null)
                {
                    m_ref.AddRef(form.NewSelectionTargets[0]);
                }
                hkNameEditHelper.ShowTargetNameInTextBox(ChildTextBox, m_ref, 0, m_title.Replace("Select ", ""));
                if (DataChangeCallback != null)
                {
                    DataChangeCallback(this, m_ref, m_idx);
                }
                hkUndoSystem.EndGroup(m_undoName);
            }
            form.Dispose();
        }
    }
}
