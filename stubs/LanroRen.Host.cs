// Stand-in for the host tool's scratch-pad framework and node model (LanroRen): hkScratchPadBase, hkScratchPadBar, hkBaseNode, hkICustomNode, hkCustomNode, hkLayoutManager.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Havok;
using HavokManaged;

namespace LanroRen
{
    /// <summary>
    /// Anything the host can refer to: it has a name, the file that owns it, and the ref list other
    /// objects point at (ParentNodes, whose owner is the node itself).
    /// </summary>
    public class hkBaseNode : hkIRefFileItem
    {
        public string Name { get; set; }
        public hkRefMaker<hkRefFile> ParentFile { get; private set; }
        public hkIRefBase ParentNodes { get; private set; }
        public hkDirtyFlags DirtyFlags;

        public hkBaseNode()
        {
            ParentFile = new hkRefMaker<hkRefFile>();
            ParentNodes = new hkRefMakerList<hkBaseNode>(this);
        }

        public hkBaseNode(string name, hkRefFile file) : this()
        {
            Name = name;
            if (file != null)
            {
                file.AddItem(this);
            }
        }
    }

    public interface hkICustomNode
    {
        string CustomNodeType { get; set; }
        string CustomNodeSuperType { get; }
        List<string> CustomNodePossibleTypes { get; }
        hkCustomParameterList CustomNodeParmList { get; }
        object CustomNodeCLI { get; }
        string LastVisitedPosition { get; set; }
    }

    /// <summary>
    /// A custom generator, modifier or event payload. Setting CustomNodeType creates a runtime (CLI)
    /// object of the class registered for that type and its editable parameter list.
    /// </summary>
    public class hkCustomNode : hkBaseNode, hkICustomNode, hkIRebuild
    {
        private static List<string[]> s_types = new List<string[]>();
        private static List<Type> s_cliTypes = new List<Type>();

        private string m_superType;
        private string m_type;

        public static void RegisterType(string superType, string typeName, Type cliType)
        {
            for (int i = 0; i < s_types.Count; i++)
            {
                if (s_types[i][0] == superType && s_types[i][1] == typeName)
                {
                    s_cliTypes[i] = cliType;
                    return;
                }
            }
            s_types.Add(new string[] { superType, typeName });
            s_cliTypes.Add(cliType);
        }

        public hkCustomNode(string superType, string typeName, string name, hkRefFile file) : base(name, file)
        {
            m_superType = superType;
            CustomNodeType = typeName;
            LastVisitedPosition = "";
        }

        public string CustomNodeSuperType { get { return m_superType; } }
        public hkCustomParameterList CustomNodeParmList { get; private set; }
        public object CustomNodeCLI { get; private set; }
        public string LastVisitedPosition { get; set; }

        public List<string> CustomNodePossibleTypes
        {
            get
            {
                List<string> types = new List<string>();
                foreach (string[] t in s_types)
                {
                    if (t[0] == m_superType)
                    {
                        types.Add(t[1]);
                    }
                }
                return types;
            }
        }

        public string CustomNodeType
        {
            get { return m_type; }
            set
            {
                for (int i = 0; i < s_types.Count; i++)
                {
                    if (s_types[i][0] == m_superType && s_types[i][1] == value)
                    {
                        m_type = value;
                        CustomNodeCLI = Activator.CreateInstance(s_cliTypes[i]);
                        CustomNodeParmList = hkCustomParameterListIterator.ToParameterList(CustomNodeCLI);
                        return;
                    }
                }
                throw new ArgumentException("Unknown custom " + m_superType + " type: " + value);
            }
        }

        /// <summary>
        /// Brings the runtime object up to date with the parameter list.
        /// </summary>
        public void RebuildNew()
        {
            hkCustomNodeRebuildHelpers.SetConstants(CustomNodeParmList, CustomNodeCLI);
            hkCustomNodeRebuildHelpers.LinkParents(CustomNodeParmList, this);
            hkCustomNodeRebuildHelpers.HookupVars(CustomNodeParmList, CustomNodeCLI, true);
        }
    }

    public delegate void hkScratchPadCallback();

    /// <summary>
    /// Base of the host's editor parts: follows the host's selection ("SelectionChange"), keeps the
    /// selected nodes of its type in m_nodeRef and calls back to populate; an empty selection or
    /// closing the part calls the shutdown callback.
    /// </summary>
    public class hkScratchPadBase : UserControl
    {
        protected hkRefMaker<hkBaseNode> m_nodeRef = new hkRefMaker<hkBaseNode>();

        private Type m_nodeType;
        private hkScratchPadCallback m_populate;
        private hkScratchPadCallback m_shutdown;
        private bool m_typeIsInterface;
        private bool m_multiSelect;

        public hkScratchPadBase()
        {
            hkMessagePump.Received += OnMessage;
        }

        protected void Init(Type nodeType, hkScratchPadBar bar, hkScratchPadCallback populate, hkScratchPadCallback repopulate)
        {
            m_nodeType = nodeType;
            m_populate = populate;
        }

        protected void SetShutdownCallback(hkScratchPadCallback shutdown)
        {
            m_shutdown = shutdown;
        }

        protected void EnableTypeIsInterface(bool enable)
        {
            m_typeIsInterface = enable;
        }

        protected void EnableMultiSelect(bool enable, bool sameTypeOnly, bool keepOrder)
        {
            m_multiSelect = enable;
        }

        protected List<T> GetNodes<T>() where T : class
        {
            List<T> nodes = new List<T>();
            foreach (hkBaseNode node in m_nodeRef.DerefAllToList())
            {
                nodes.Add(node as T);
            }
            return nodes;
        }

        public virtual void findDGVAndPickAProp(string propName)
        {
        }

        private void OnMessage(object sender, string message, object arg1, object arg2, object arg3)
        {
            if (message != "SelectionChange" || m_nodeType == null)
            {
                return;
            }

            m_nodeRef.ClearRefs();
            foreach (hkBaseNode node in hkDataStore.Selection.Nodes)
            {
                bool fits = m_typeIsInterface ? m_nodeType.IsInstanceOfType(node) : node.GetType() == m_nodeType;
                if (fits && (m_multiSelect || m_nodeRef.RefCount == 0))
                {
                    m_nodeRef.AddRef(node.ParentNodes);
                }
            }

            if (m_nodeRef.RefCount == 0)
            {
                if (m_shutdown != null)
                {
                    m_shutdown();
                }
            }
            else if (m_populate != null)
            {
                m_populate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hkMessagePump.Received -= OnMessage;
                if (m_shutdown != null)
                {
                    m_shutdown();
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The title strip at the top of an editor part.
    /// </summary>
    public class hkScratchPadBar : Panel
    {
        private Label m_title = new Label();

        public hkScratchPadBar()
        {
            m_title.Dock = DockStyle.Fill;
            m_title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            m_title.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10f, System.Drawing.FontStyle.Bold);
            Controls.Add(m_title);
        }

        public string TitleString
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }
    }

    public class hkLayoutManager
    {
        public static hkLayoutManager CurrentLayout = new hkLayoutManager();

        /// <summary>
        /// The host's main window is the first one it opened.
        /// </summary>
        public Form GetMainForm()
        {
            return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
        }
    }
}
