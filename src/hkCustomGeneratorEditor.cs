#pragma warning disable 1591
#region Using directives

using LanroRen;

#endregion

namespace LanroRen
{
    public class hkCustomGeneratorEditor : hkScratchPadBase
    {
        #region private variables

        private System.ComponentModel.IContainer components;
        private hkScratchPadBar scratchPadBar;
        private System.Windows.Forms.ToolTip theToolTip;
        private hkCustomNodeEditorPanel theEditor;
        #endregion

        protected hkBaseNode GetBaseNode()
        {
            return(hkBaseNode)m_nodeRef.QuickDeref(0);
        }

        protected hkICustomNode GetCustomNode()
        {
            return (hkBaseNode)m_nodeRef.QuickDeref(0) as hkICustomNode;
        }

        protected hkBaseNode GetBaseNode(int i)
        {
            return(hkBaseNode)m_nodeRef.QuickDeref(i);
        }

        protected hkICustomNode GetCustomNode(int i)
        {
            return (hkBaseNode)m_nodeRef.QuickDeref(i) as hkICustomNode;
        }

        protected System.Collections.Generic.List<hkBaseNode> GetBaseNodes()
        {
            return m_nodeRef.DerefAllToList();
        }

        protected System.Collections.Generic.List<hkICustomNode> GetCustomNodes()
        {
            return GetNodes<hkICustomNode>();
        }

        protected int GetNodeCount()
        {
            return m_nodeRef.RefCount;
        }

        #region constructors
        public hkCustomGeneratorEditor() : base()
        {
            InitializeComponent();
            Init(typeof(hkICustomNode), scratchPadBar, Populate, Populate);
            SetShutdownCallback(ShuttingDown);

            EnableTypeIsInterface(true);

            EnableMultiSelect(true, true, true);
        }
        #endregion

        #region more boring stuff
        protected void ShuttingDown()
        {
            theEditor.Populate(new System.Collections.Generic.List<hkBaseNode>());
        }

        // point editor and subeditors at the object.
        protected void Populate()
        {
            System.Collections.Generic.List<hkBaseNode> nodes = m_nodeRef.DerefAllToList();

            theEditor.Populate(nodes);
      
            PopulateTitleString();
        }

        private void PopulateTitleString()
        {
            hkICustomNode node = GetCustomNode();
            scratchPadBar.TitleString = "Custom " + CamelCaseToTitleString(node.CustomNodeSuperType) + " Editor";
        }

        private static string CamelCaseToTitleString(string str)
        {
            str = str.Substring(0, 1).ToUpper() + str.Substring(1);
            return System.Text.RegularExpressions.Regex.Replace(str, @"(\B[A-Z])", @" $1");
        }

        public override void findDGVAndPickAProp(string propName)
        {
            theEditor.SelectPropertyFromName(propName);    
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.scratchPadBar = new LanroRen.hkScratchPadBar();
            this.theToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.theEditor = new LanroRen.hkCustomNodeEditorPanel();
            this.SuspendLayout();
            // 
            // scratchPadBar
            // 
            this.scratchPadBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.scratchPadBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.scratchPadBar.Location = new System.Drawing.Point(0, 0);
            this.scratchPadBar.Name = "scratchPadBar";
            this.scratchPadBar.Size = new System.Drawing.Size(730, 45);
            this.scratchPadBar.TabIndex = 0;
            this.scratchPadBar.TitleString = "Custom Generator Editor";
            // 
            // theEditor
            // 
            this.theEditor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.theEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.theEditor.Location = new System.Drawing.Point(0, 45);
            this.theEditor.Name = "theEditor";
            this.theEditor.Size = new System.Drawing.Size(730, 222);
            this.theEditor.TabIndex = 15;
            // 
            // hkCustomGeneratorEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(700, 250);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.Controls.Add(this.theEditor);
            this.Controls.Add(this.scratchPadBar);
            this.Name = "hkCustomGeneratorEditor";
            this.Size = new System.Drawing.Size(730, 267);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
