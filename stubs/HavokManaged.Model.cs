// Stand-in for the host tool's managed data model (namespace HavokManaged): references, files, the file's items, the data store, undo system and message pump.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Havok;
using LanroRen;

namespace HavokManaged
{
    /// <summary>
    /// One side of a reference. A ref maker (owned by OwnerObj) holds targets; each target is the
    /// ParentNodes ref of a node, whose OwnerObj is that node.
    /// </summary>
    public interface hkIRefBase
    {
        int RefCount { get; }
        hkIRefBase GetRef(int i);
        object OwnerObj { get; }
        string OwnerName { get; }
        Type DerefType { get; }
        void AddRef(hkIRefBase target);
        void ClearRefs();
        void SetOwner(object owner);
    }

    public class hkRefMakerList<T> : hkIRefBase where T : class
    {
        private List<hkIRefBase> m_refs = new List<hkIRefBase>();
        private object m_owner;

        public hkRefMakerList()
        {
        }

        public hkRefMakerList(object owner)
        {
            m_owner = owner;
        }

        public int RefCount { get { return m_refs.Count; } }
        public object OwnerObj { get { return m_owner; } }
        public string OwnerName { get { hkIRefFileItem item = m_owner as hkIRefFileItem; return item == null ? null : item.Name; } }
        public Type DerefType { get { return typeof(T); } }

        public hkIRefBase GetRef(int i)
        {
            return i >= 0 && i < m_refs.Count ? m_refs[i] : null;
        }

        public T QuickDeref(int i)
        {
            hkIRefBase r = GetRef(i);
            return r == null ? null : r.OwnerObj as T;
        }

        public List<T> DerefAllToList()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < m_refs.Count; i++)
            {
                list.Add(QuickDeref(i));
            }
            return list;
        }

        public void AddRef(hkIRefBase target)
        {
            m_refs.Add(target);
        }

        public void ClearRefs()
        {
            m_refs.Clear();
        }

        public void SetOwner(object owner)
        {
            m_owner = owner;
        }
    }

    public class hkRefMaker<T> : hkRefMakerList<T> where T : class
    {
        public hkRefMaker()
        {
        }

        public hkRefMaker(object owner) : base(owner)
        {
        }
    }

    public class hkList<T> : List<T>
    {
    }

    public interface hkIRefFileItem
    {
        string Name { get; }
        hkIRefBase ParentNodes { get; }
    }

    public class hkIRefFileItemComparer : IComparer<hkIRefFileItem>
    {
        public int Compare(hkIRefFileItem x, hkIRefFileItem y)
        {
            return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
        }
    }

    public interface hkIRebuild
    {
        void RebuildNew();
    }

    [Flags]
    public enum hkDirtyFlags
    {
        None = 0,
        SubGraph = 1,
        Icon = 2,
        Data = 4,
    }

    public enum hkClassEnum
    {
        hkbGenerator,
        hkbVariableDescription,
        hkbCharacterPropertyDescription,
        hkbEventDescription,
        hkbEventPayloadDescription,
        hkbAttributeDescription,
    }

    public enum hkVariableTypeEnum
    {
        VARIABLE_TYPE_BOOL,
        VARIABLE_TYPE_INT8,
        VARIABLE_TYPE_INT16,
        VARIABLE_TYPE_INT32,
        VARIABLE_TYPE_UINT8,
        VARIABLE_TYPE_UINT16,
        VARIABLE_TYPE_UINT32,
        VARIABLE_TYPE_REAL,
        VARIABLE_TYPE_POINTER,
        VARIABLE_TYPE_VECTOR4,
        VARIABLE_TYPE_QUATERNION,
    }

    public enum hkCharacterPropertyTypeEnum
    {
        VARIABLE_TYPE_BOOL,
        VARIABLE_TYPE_INT8,
        VARIABLE_TYPE_INT16,
        VARIABLE_TYPE_INT32,
        VARIABLE_TYPE_REAL,
        VARIABLE_TYPE_BONEINDEX,
        VARIABLE_TYPE_RAGDOLL_BONEINDEX,
        VARIABLE_TYPE_BONE_INDEX_ARRAY,
        VARIABLE_TYPE_BONE_WEIGHT_ARRAY,
        VARIABLE_TYPE_VECTOR4,
        VARIABLE_TYPE_QUATERNION,
        VARIABLE_TYPE_MODEL,
    }

    /// <summary>
    /// A behaviour file: the items whose ParentFile points at it.
    /// </summary>
    public class hkRefFile : hkBaseNode
    {
        private List<hkBaseNode> m_items = new List<hkBaseNode>();

        public bool Dirty;

        public hkRefFile(string name) : base(name, null)
        {
        }

        public void AddItem(hkBaseNode item)
        {
            item.ParentFile.ClearRefs();
            item.ParentFile.AddRef(ParentNodes);
            m_items.Add(item);
        }

        public List<hkIRefFileItem> EnumItems(Type type, string filter, int minDepth, int maxDepth)
        {
            return ListItems(type, filter, false);
        }

        /// <summary>
        /// Also matches custom nodes whose runtime object is of the type.
        /// </summary>
        public List<hkIRefFileItem> LooselyEnumItems(Type type, string filter, int minDepth, int maxDepth)
        {
            return ListItems(type, filter, true);
        }

        private List<hkIRefFileItem> ListItems(Type type, string filter, bool loosely)
        {
            List<hkIRefFileItem> list = new List<hkIRefFileItem>();
            foreach (hkBaseNode item in m_items)
            {
                hkICustomNode custom = item as hkICustomNode;
                bool fits = type.IsInstanceOfType(item) || (loosely && custom != null && type.IsInstanceOfType(custom.CustomNodeCLI));
                if (fits && item.ParentFile.QuickDeref(0) == this && item.Name != null && item.Name.Contains(filter))
                {
                    list.Add(item);
                }
            }
            return list;
        }
    }

    public class hkEvent : hkBaseNode
    {
        public hkEvent(string name, hkRefFile file) : base(name, file)
        {
        }
    }

    public class hkAttribute : hkBaseNode
    {
        public hkAttribute(string name, hkRefFile file) : base(name, file)
        {
        }
    }

    /// <summary>
    /// A behaviour variable of any type.
    /// </summary>
    public class hkFloatVariable : hkBaseNode
    {
        public hkVariableTypeEnum VariableType;

        public hkFloatVariable(string name, hkVariableTypeEnum type, hkRefFile file) : base(name, file)
        {
            VariableType = type;
        }
    }

    public class hkCharacterPropertyInfo
    {
        public hkCharacterPropertyTypeEnum PropType;
    }

    public class hkCharacterProperty : hkBaseNode
    {
        public hkCharacterPropertyInfo TheProp = new hkCharacterPropertyInfo();

        public hkCharacterProperty(string name, hkCharacterPropertyTypeEnum type, hkRefFile file) : base(name, file)
        {
            TheProp.PropType = type;
        }
    }

    public class hkCustomEventPayload : hkCustomNode
    {
        public hkCustomEventPayload(string typeName, string name, hkRefFile file) : base("EventPayload", typeName, name, file)
        {
        }
    }

    public class hkEventTrigger : hkBaseNode
    {
        public hkRefMaker<hkEvent> Event;
        public float Time;

        public hkEventTrigger()
        {
            Event = new hkRefMaker<hkEvent>(this);
        }
    }

    public class hkFloatCurvePoint : hkBaseNode
    {
        public float Time;
        public float Value;
    }

    public class hkFloatCurve : hkBaseNode
    {
        public hkRefMaker<hkFloatVariable> Variable;
        public hkRefMakerList<hkFloatCurvePoint> CurvePoints;

        public hkFloatCurve()
        {
            Variable = new hkRefMaker<hkFloatVariable>(this);
            CurvePoints = new hkRefMakerList<hkFloatCurvePoint>(this);
        }
    }

    /// <summary>
    /// A recorded sequence: the host fills it with the character's cached events and variable curves.
    /// </summary>
    public class hkSequence : hkBaseNode
    {
        public hkRefMakerList<hkEventTrigger> EventTriggers;
        public hkRefMakerList<hkFloatCurve> FloatCurves;

        public hkSequence()
        {
            EventTriggers = new hkRefMakerList<hkEventTrigger>(this);
            FloatCurves = new hkRefMakerList<hkFloatCurve>(this);
        }
    }

    public class hkRagdollInstance
    {
        public List<string> m_rigidBodies = new List<string>();
    }

    public class hkCharacter : hkBaseNode
    {
        public List<string> Bones = new List<string>();
        public hkRagdollInstance RagdollInstance;

        public hkCharacter(string name) : base(name, null)
        {
        }
    }

    public class hkBoneInfo
    {
        public string Name;
    }

    /// <summary>
    /// The bones (or ragdoll bodies) of a character, in index order.
    /// </summary>
    public class hkBoneInfoConsolidator
    {
        public List<hkBoneInfo> RawList;

        public bool Init(hkCharacter character, bool ragdoll, bool unused)
        {
            RawList = new List<hkBoneInfo>();
            foreach (string name in ragdoll ? character.RagdollInstance.m_rigidBodies : character.Bones)
            {
                RawList.Add(new hkBoneInfo { Name = name });
            }
            return RawList.Count > 0;
        }

        public void Toss()
        {
            RawList = null;
        }
    }

    public class hkSelection
    {
        public List<hkBaseNode> Nodes = new List<hkBaseNode>();

        public void SelectChild(hkBaseNode node)
        {
            SelectFromScratch(node, null);
        }

        public void SelectFromScratch(hkBaseNode node, object unused)
        {
            Nodes = new List<hkBaseNode> { node };
            hkMessagePump.Send(this, "SelectionChange", null, null, null);
        }

        public void Select(List<hkBaseNode> nodes)
        {
            Nodes = new List<hkBaseNode>(nodes);
            hkMessagePump.Send(this, "SelectionChange", null, null, null);
        }
    }

    public static class hkDataStore
    {
        public static hkSelection Selection = new hkSelection();
        public static hkRefMaker<hkCharacter> CurrentCharacter = new hkRefMaker<hkCharacter>();

        private static List<hkBaseNode> s_dirtyNodes = new List<hkBaseNode>();

        public static void SetDirtyFlags(hkBaseNode node, hkDirtyFlags flags)
        {
            node.DirtyFlags |= flags;
            if (!s_dirtyNodes.Contains(node))
            {
                s_dirtyNodes.Add(node);
            }
        }

        public static void MakeTopGraphDirty(hkBaseNode node)
        {
            hkRefFile file = node.ParentFile.QuickDeref(0);
            if (file != null)
            {
                file.Dirty = true;
            }
        }

        /// <summary>
        /// Rebuilds the dirty nodes once the outermost undo group closes, or now outside a group.
        /// </summary>
        public static void FixGraphsAtEndOfUndoBlock(object unused)
        {
            hkUndoSystem.AtEndOfBlock(delegate
            {
                foreach (hkBaseNode node in s_dirtyNodes)
                {
                    hkIRebuild rebuild = node as hkIRebuild;
                    if (rebuild != null)
                    {
                        rebuild.RebuildNew();
                    }
                    node.DirtyFlags = hkDirtyFlags.None;
                }
                s_dirtyNodes.Clear();
            });
        }

        public static object CreateObject(Type type, hkRefFile file, int count)
        {
            hkBaseNode node = (hkBaseNode)Activator.CreateInstance(type);
            file.AddItem(node);
            return node;
        }

        /// <summary>
        /// The node being dragged, if it (or its runtime object) is of the type, is not the owner
        /// and does not already lead back to the owner.
        /// </summary>
        public static hkBaseNode GetFilteredDraggedObject(DragEventArgs e, Type type, hkBaseNode owner, bool loosely, bool dropping)
        {
            foreach (string format in e.Data.GetFormats())
            {
                hkBaseNode node = e.Data.GetData(format) as hkBaseNode;
                if (node == null)
                {
                    continue;
                }
                hkICustomNode custom = node as hkICustomNode;
                bool fits = type.IsInstanceOfType(node) || (loosely && custom != null && type.IsInstanceOfType(custom.CustomNodeCLI));
                if (fits && !Reaches(node, owner))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// True when 'to' is 'from' or one of its children, through the refs of custom nodes.
        /// </summary>
        public static bool Reaches(hkBaseNode from, hkBaseNode to)
        {
            if (from == to)
            {
                return true;
            }
            hkICustomNode custom = from as hkICustomNode;
            if (custom == null)
            {
                return false;
            }
            foreach (hkIRefBase r in hkCustomParameterListIterator.CollectRefs(custom.CustomNodeParmList))
            {
                for (int i = 0; i < r.RefCount; i++)
                {
                    hkBaseNode child = r.GetRef(i).OwnerObj as hkBaseNode;
                    if (child != null && Reaches(child, to))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Groups edits into named undo entries. History lists the closed outermost entries.
    /// </summary>
    public static class hkUndoSystem
    {
        public static List<string> History = new List<string>();

        private static int s_depth;
        private static bool s_enabled = true;
        private static string s_collecting;
        private static List<Action> s_atEnd = new List<Action>();

        public static void BeginGroup(string name)
        {
            s_depth++;
        }

        public static void EndGroup(string name)
        {
            s_depth--;
            if (s_depth == 0)
            {
                if (s_enabled)
                {
                    History.Add(name);
                }
                RunAtEnd();
            }
        }

        public static void BeginCollecting(string name)
        {
            s_collecting = name;
            BeginGroup(name);
        }

        public static void EndCollecting()
        {
            EndGroup(s_collecting);
        }

        public static bool Enable(bool enable)
        {
            bool old = s_enabled;
            s_enabled = enable;
            return old;
        }

        public static void AtEndOfBlock(Action action)
        {
            s_atEnd.Add(action);
            if (s_depth == 0)
            {
                RunAtEnd();
            }
        }

        private static void RunAtEnd()
        {
            List<Action> actions = new List<Action>(s_atEnd);
            s_atEnd.Clear();
            foreach (Action a in actions)
            {
                a();
            }
        }
    }

    public delegate void hkMessageHandler(object sender, string message, object arg1, object arg2, object arg3);

    public static class hkMessagePump
    {
        public static event hkMessageHandler Received;

        public static void Send(object sender, string message, object arg1, object arg2, object arg3)
        {
            if (Received != null)
            {
                Received(sender, message, arg1, arg2, arg3);
            }
        }
    }
}
