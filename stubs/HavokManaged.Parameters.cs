// Stand-in for the host tool's custom-node parameter machinery (namespace HavokManaged): the editable mirror of a runtime object, its iterator, rebuild helpers and path access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Havok;
using LanroRen;

namespace HavokManaged
{
    /// <summary>
    /// Editable mirror of a runtime object: one value per shown property. Plain values are kept
    /// as they are (enums and flags as their names), refs as ref makers, nested objects as
    /// parameter lists and lists as hkList&lt;object&gt;.
    /// </summary>
    public class hkCustomParameterList
    {
        public List<string> Names = new List<string>();
        public List<object> Values = new List<object>();

        public object GetValue(string name)
        {
            int idx = Names.IndexOf(name);
            return idx < 0 ? null : Values[idx];
        }
    }

    /// <summary>
    /// Walks the public properties of a runtime object together with its parameter list.
    /// </summary>
    public class hkCustomParameterListIterator
    {
        public enum ItemTypeEnum
        {
            Item_float,
            Item_string,
            Item_bool,
            Item_enum,
            Item_flags,
            Item_event,
            Item_eventpayload,
            Item_boneidx,
            Item_ragdollboneidx,
            Item_variableidx,
            Item_attributeidx,
            Item_objpointer,
            Item_childgenerator,
            Item_childmodifier,
            Item_customparam,
            Item_list,
        }

        private PropertyInfo[] m_props;
        private bool m_displayableOnly;

        public hkCustomParameterListIterator(object dataObj, hkCustomParameterList list, bool displayableOnly)
        {
            m_props = dataObj == null ? new PropertyInfo[0] : dataObj.GetType().GetProperties();
            ParamList = list;
            m_displayableOnly = displayableOnly;
            PropListIdx = -1;
        }

        public hkCustomParameterList ParamList { get; private set; }
        public int PropListIdx { get; private set; }
        public int ParamListIdx { get; private set; }
        public PropertyInfo Prop { get; private set; }
        public ItemTypeEnum ItemType { get; private set; }

        public bool Next()
        {
            while (++PropListIdx < m_props.Length)
            {
                Prop = m_props[PropListIdx];
                ParamListIdx = ParamList.Names.IndexOf(Prop.Name);
                if (ParamListIdx >= 0 && (!m_displayableOnly || IsDisplayable(Prop)))
                {
                    ItemType = GetItemTypeEnum(Prop.PropertyType, Prop);
                    return true;
                }
            }
            return false;
        }

        private static bool IsDisplayable(PropertyInfo pi)
        {
            BrowsableAttribute b = Attribute.GetCustomAttribute(pi, typeof(BrowsableAttribute)) as BrowsableAttribute;
            return b == null || b.Browsable;
        }

        public static ItemTypeEnum GetItemTypeEnum(Type t, PropertyInfo pi)
        {
            if (t == typeof(string))
            {
                return ItemTypeEnum.Item_string;
            }
            if (t == typeof(bool))
            {
                return ItemTypeEnum.Item_bool;
            }
            if (t.IsEnum)
            {
                return t.IsDefined(typeof(FlagsAttribute), false) ? ItemTypeEnum.Item_flags : ItemTypeEnum.Item_enum;
            }
            if (t.IsPrimitive)
            {
                hkbRoleAttribute role = hkAttributeCache.GetCustomAttribute(pi, typeof(hkbRoleAttribute)) as hkbRoleAttribute;
                if (role != null)
                {
                    switch (role.m_role)
                    {
                        case hkbRoleAttribute.Role.ROLE_EVENT_ID:
                            return ItemTypeEnum.Item_event;
                        case hkbRoleAttribute.Role.ROLE_VARIABLE_INDEX:
                            return ItemTypeEnum.Item_variableidx;
                        case hkbRoleAttribute.Role.ROLE_ATTRIBUTE_INDEX:
                            return ItemTypeEnum.Item_attributeidx;
                        case hkbRoleAttribute.Role.ROLE_BONE_INDEX:
                            return (role.m_flags & hkbRoleAttribute.FlagBits.FLAG_RAGDOLL) != 0 ? ItemTypeEnum.Item_ragdollboneidx : ItemTypeEnum.Item_boneidx;
                    }
                }
                return ItemTypeEnum.Item_float;
            }
            if (typeof(hkbGenerator).IsAssignableFrom(t))
            {
                return ItemTypeEnum.Item_childgenerator;
            }
            if (typeof(hkbModifier).IsAssignableFrom(t))
            {
                return ItemTypeEnum.Item_childmodifier;
            }
            if (typeof(hkbEventPayload).IsAssignableFrom(t))
            {
                return ItemTypeEnum.Item_eventpayload;
            }
            if (t == typeof(object))
            {
                return ItemTypeEnum.Item_objpointer;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                return ItemTypeEnum.Item_list;
            }
            return ItemTypeEnum.Item_customparam;
        }

        public static string GetFormattedTypeString(Type t, PropertyInfo pi)
        {
            switch (GetItemTypeEnum(t, pi))
            {
                case ItemTypeEnum.Item_event: return "Event";
                case ItemTypeEnum.Item_eventpayload: return "Event Payload";
                case ItemTypeEnum.Item_boneidx: return "Bone Index";
                case ItemTypeEnum.Item_ragdollboneidx: return "Ragdoll Bone Index";
                case ItemTypeEnum.Item_variableidx: return "Variable Index";
                case ItemTypeEnum.Item_attributeidx: return "Attribute Index";
                case ItemTypeEnum.Item_objpointer: return "Object Pointer";
                case ItemTypeEnum.Item_childgenerator: return "Generator";
                case ItemTypeEnum.Item_childmodifier: return "Modifier";
                case ItemTypeEnum.Item_enum: return "Enum " + t.Name;
                case ItemTypeEnum.Item_flags: return "Flags " + t.Name;
                case ItemTypeEnum.Item_list: return "Array of " + GetFormattedTypeString(GetArrayElementType(t), pi);
            }
            switch (t.Name)
            {
                case "Single": return "Real";
                case "Boolean": return "Bool";
            }
            return t.Name;
        }

        public static Type GetArrayElementType(Type listType)
        {
            if (listType.IsArray)
            {
                return listType.GetElementType();
            }
            return listType.GetGenericArguments()[0];
        }

        public static object GetArrayElement(object list, int idx)
        {
            IList l = list as IList;
            return l != null && idx >= 0 && idx < l.Count ? l[idx] : null;
        }

        public static void SetArrayElement(object list, int idx, object val)
        {
            IList l = list as IList;
            if (l != null && idx >= 0 && idx < l.Count)
            {
                l[idx] = val;
            }
        }

        /// <summary>
        /// Mirrors a runtime value of type t (null gives the type's default).
        /// </summary>
        public static object ToHighLevelObject(object value, Type t, PropertyInfo pi)
        {
            switch (GetItemTypeEnum(t, pi))
            {
                case ItemTypeEnum.Item_string:
                    return value ?? "";
                case ItemTypeEnum.Item_enum:
                case ItemTypeEnum.Item_flags:
                    return (value ?? Activator.CreateInstance(t)).ToString();
                case ItemTypeEnum.Item_event:
                    return new hkRefMaker<hkEvent>();
                case ItemTypeEnum.Item_eventpayload:
                case ItemTypeEnum.Item_variableidx:
                case ItemTypeEnum.Item_attributeidx:
                case ItemTypeEnum.Item_objpointer:
                case ItemTypeEnum.Item_childgenerator:
                case ItemTypeEnum.Item_childmodifier:
                    return new hkRefMaker<hkBaseNode>();
                case ItemTypeEnum.Item_list:
                    {
                        hkList<object> list = new hkList<object>();
                        if (value != null)
                        {
                            foreach (object o in (IList)value)
                            {
                                list.Add(ToHighLevelObject(o, GetArrayElementType(t), pi));
                            }
                        }
                        return list;
                    }
                case ItemTypeEnum.Item_customparam:
                    return ToParameterList(value ?? Activator.CreateInstance(t));
            }
            return value ?? Activator.CreateInstance(t);
        }

        /// <summary>
        /// Mirrors the shown properties of a runtime object, such as a custom node's own.
        /// </summary>
        public static hkCustomParameterList ToParameterList(object obj)
        {
            hkCustomParameterList list = new hkCustomParameterList();
            foreach (PropertyInfo p in obj.GetType().GetProperties())
            {
                if (IsDisplayable(p))
                {
                    list.Names.Add(p.Name);
                    list.Values.Add(ToHighLevelObject(p.GetValue(obj, null), p.PropertyType, p));
                }
            }
            return list;
        }

        public static object CreateHighLevelObjectOfType(Type t, PropertyInfo pi)
        {
            return ToHighLevelObject(null, t, pi);
        }

        public static void GrowArrayByOne(hkList<object> list, Type elementType, PropertyInfo pi)
        {
            list.Add(CreateHighLevelObjectOfType(elementType, pi));
        }

        public static void AdjustArraySize(hkList<object> list, int size, Type elementType, PropertyInfo pi)
        {
            while (list.Count > size)
            {
                list.RemoveAt(list.Count - 1);
            }
            while (list.Count < size)
            {
                GrowArrayByOne(list, elementType, pi);
            }
        }

        /// <summary>
        /// Clears every ref with a target below the list; returns each as (ref, its first target).
        /// </summary>
        public static List<DictionaryEntry> ClearRefsOnNestedRefMakers(hkCustomParameterList list)
        {
            List<DictionaryEntry> cleared = new List<DictionaryEntry>();
            foreach (hkIRefBase r in CollectRefs(list))
            {
                if (r.RefCount > 0)
                {
                    cleared.Add(new DictionaryEntry(r, r.GetRef(0)));
                    r.ClearRefs();
                }
            }
            return cleared;
        }

        /// <summary>
        /// Every ref held in a parameter list, its nested lists and their elements.
        /// </summary>
        public static List<hkIRefBase> CollectRefs(object value)
        {
            List<hkIRefBase> refs = new List<hkIRefBase>();
            if (value is hkIRefBase)
            {
                refs.Add((hkIRefBase)value);
            }
            else if (value is hkCustomParameterList || value is hkList<object>)
            {
                foreach (object o in value is hkList<object> ? (IList)value : ((hkCustomParameterList)value).Values)
                {
                    refs.AddRange(CollectRefs(o));
                }
            }
            return refs;
        }
    }

    public static class hkAttributeCache
    {
        public static Attribute GetCustomAttribute(PropertyInfo pi, Type attributeType)
        {
            return pi == null ? null : Attribute.GetCustomAttribute(pi, attributeType);
        }
    }

    public static class hkRefUtils
    {
        public static object GetProp(object obj, string name)
        {
            return obj.GetType().GetProperty(name).GetValue(obj, null);
        }

        public static void SetProp(object obj, string name, object value)
        {
            obj.GetType().GetProperty(name).SetValue(obj, value, null);
        }

        public static void BeginAutoDeleting()
        {
        }

        public static void EndAutoDeleting()
        {
        }
    }

    /// <summary>
    /// Pushes a node's parameter list into its runtime object.
    /// </summary>
    public static class hkCustomNodeRebuildHelpers
    {
        /// <summary>
        /// Writes every fixed value into the runtime object, sizing its lists to match. Values
        /// that are null are taken back from the runtime object.
        /// </summary>
        public static void SetConstants(hkCustomParameterList list, object cli)
        {
            for (int i = 0; i < list.Names.Count; i++)
            {
                PropertyInfo pi = cli.GetType().GetProperty(list.Names[i]);
                object val = list.Values[i];
                object newVal = null;
                if (val == null)
                {
                    list.Values[i] = hkCustomParameterListIterator.ToHighLevelObject(pi.GetValue(cli, null), pi.PropertyType, pi);
                }
                else if (val is hkCustomParameterList || val is hkList<object>)
                {
                    object sub = pi.GetValue(cli, null);
                    if (sub == null)
                    {
                        sub = Activator.CreateInstance(pi.PropertyType);
                        pi.SetValue(cli, sub, null);
                    }
                    SetNested(val, sub, pi.PropertyType, pi);
                }
                else if (ConvertObjectBeforeSetting(hkCustomParameterListIterator.GetItemTypeEnum(pi.PropertyType, pi), pi.PropertyType, val, ref newVal))
                {
                    pi.SetValue(cli, newVal, null);
                }
            }
        }

        private static void SetNested(object val, object sub, Type t, PropertyInfo pi)
        {
            hkList<object> list = val as hkList<object>;
            if (list == null)
            {
                SetConstants((hkCustomParameterList)val, sub);
                return;
            }
            IList cliList = (IList)sub;
            Type elementType = hkCustomParameterListIterator.GetArrayElementType(t);
            while (cliList.Count > list.Count)
            {
                cliList.RemoveAt(cliList.Count - 1);
            }
            while (cliList.Count < list.Count)
            {
                bool empty = elementType == typeof(object) || typeof(hkbNode).IsAssignableFrom(elementType);
                cliList.Add(elementType == typeof(string) ? "" : (empty ? null : Activator.CreateInstance(elementType)));
            }
            hkCustomParameterListIterator.ItemTypeEnum itemType = hkCustomParameterListIterator.GetItemTypeEnum(elementType, pi);
            for (int i = 0; i < list.Count; i++)
            {
                object newVal = null;
                if (list[i] is hkCustomParameterList || list[i] is hkList<object>)
                {
                    SetNested(list[i], cliList[i], elementType, pi);
                }
                else if (list[i] != null && ConvertObjectBeforeSetting(itemType, elementType, list[i], ref newVal))
                {
                    cliList[i] = newVal;
                }
            }
        }

        /// <summary>
        /// Converts a parameter value to what the runtime object holds: events, variables and
        /// attributes become their index in the file, child refs the child's runtime object, enum
        /// names the enum value. Bound values and nested data are not converted.
        /// </summary>
        public static bool ConvertObjectBeforeSetting(hkCustomParameterListIterator.ItemTypeEnum type, Type t, object val, ref object newVal)
        {
            if (val == null || val is hkRefMaker<hkFloatVariable> || val is hkRefMaker<hkCharacterProperty> || val is hkCustomParameterList || val is hkList<object>)
            {
                return false;
            }
            hkIRefBase r = val as hkIRefBase;
            object target = r == null || r.RefCount == 0 ? null : r.GetRef(0).OwnerObj;
            try
            {
                switch (type)
                {
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_event:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_variableidx:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_attributeidx:
                        {
                            int idx = -1;
                            hkBaseNode node = target as hkBaseNode;
                            if (node != null && node.ParentFile.QuickDeref(0) != null)
                            {
                                idx = node.ParentFile.QuickDeref(0).EnumItems(node.GetType(), "", 1, -1).IndexOf(node);
                            }
                            newVal = Convert.ChangeType(idx, t);
                            return true;
                        }
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_eventpayload:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_childgenerator:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_childmodifier:
                        {
                            hkICustomNode custom = target as hkICustomNode;
                            newVal = custom == null ? null : custom.CustomNodeCLI;
                            return newVal == null || t.IsInstanceOfType(newVal);
                        }
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_objpointer:
                        newVal = target;
                        return true;
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_enum:
                    case hkCustomParameterListIterator.ItemTypeEnum.Item_flags:
                        newVal = Enum.Parse(t, val.ToString());
                        return true;
                }
                newVal = Convert.ChangeType(val, t);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// With hookup, records in the runtime node which variable or character property each
        /// bound path uses; without, drops every binding.
        /// </summary>
        public static void HookupVars(hkCustomParameterList list, object cli, bool hookup)
        {
            hkbNode node = cli as hkbNode;
            if (node == null)
            {
                return;
            }
            node.m_variableBindings.Clear();
            if (hookup)
            {
                Hookup(list, "", node);
            }
        }

        private static void Hookup(object val, string path, hkbNode node)
        {
            if (val is hkRefMaker<hkFloatVariable> || val is hkRefMaker<hkCharacterProperty>)
            {
                hkIRefBase r = (hkIRefBase)val;
                if (r.RefCount > 0)
                {
                    node.m_variableBindings[path] = r.GetRef(0).OwnerObj;
                }
            }
            else if (val is hkCustomParameterList)
            {
                hkCustomParameterList list = (hkCustomParameterList)val;
                for (int i = 0; i < list.Names.Count; i++)
                {
                    Hookup(list.Values[i], path == "" ? list.Names[i] : path + "/" + list.Names[i], node);
                }
            }
            else if (val is hkList<object>)
            {
                hkList<object> list = (hkList<object>)val;
                for (int i = 0; i < list.Count; i++)
                {
                    Hookup(list[i], path + ":" + i, node);
                }
            }
        }

        public static void LinkParents(hkCustomParameterList list, hkBaseNode owner)
        {
            foreach (hkIRefBase r in hkCustomParameterListIterator.CollectRefs(list))
            {
                r.SetOwner(owner);
            }
        }
    }

    /// <summary>
    /// Reads and writes a node's parameters by path: names joined by '/', list indexes by ':',
    /// e.g. "m_eventSequencedData:0/m_events:2/m_time".
    /// </summary>
    public static class hkCustomNodeUtils
    {
        public static object GetValue(hkICustomNode node, string path, ref bool ok)
        {
            object val = Walk(node, path, false, null, ref ok);
            return ok ? val : null;
        }

        /// <summary>
        /// Sets the value at the path, adding list elements that are missing on the way.
        /// </summary>
        public static bool SetLeafValue(hkICustomNode node, string path, object value)
        {
            bool ok = false;
            Walk(node, path, true, value, ref ok);
            return ok;
        }

        public static hkList<object> GetArray(hkICustomNode node, string path)
        {
            bool ok = false;
            return GetValue(node, path, ref ok) as hkList<object>;
        }

        public static void ClearArray(hkICustomNode node, string path)
        {
            hkList<object> list = GetArray(node, path);
            if (list != null)
            {
                list.Clear();
            }
        }

        public static int GetArrayLength(hkICustomNode node, string path)
        {
            hkList<object> list = GetArray(node, path);
            return list == null ? -1 : list.Count;
        }

        private static object Walk(hkICustomNode node, string path, bool set, object value, ref bool ok)
        {
            ok = false;
            object cur = node.CustomNodeParmList;
            Type t = node.CustomNodeCLI.GetType();
            PropertyInfo pi = null;
            List<string> parts = new List<string>();
            List<bool> isIndex = new List<bool>();
            string part = "";
            bool index = false;
            foreach (char c in path + "/")
            {
                if (c == '/' || c == ':')
                {
                    if (part != "")
                    {
                        parts.Add(part);
                        isIndex.Add(index);
                    }
                    part = "";
                    index = (c == ':');
                }
                else
                {
                    part += c;
                }
            }
            for (int i = 0; i < parts.Count; i++)
            {
                bool last = (i == parts.Count - 1);
                if (isIndex[i])
                {
                    hkList<object> list = cur as hkList<object>;
                    int idx;
                    if (list == null || !int.TryParse(parts[i], out idx) || idx < 0)
                    {
                        return null;
                    }
                    t = hkCustomParameterListIterator.GetArrayElementType(t);
                    while (set && list.Count <= idx)
                    {
                        hkCustomParameterListIterator.GrowArrayByOne(list, t, pi);
                    }
                    if (idx >= list.Count)
                    {
                        return null;
                    }
                    if (set && last)
                    {
                        list[idx] = value;
                    }
                    cur = list[idx];
                }
                else
                {
                    hkCustomParameterList list = cur as hkCustomParameterList;
                    int idx = list == null ? -1 : list.Names.IndexOf(parts[i]);
                    if (idx < 0)
                    {
                        return null;
                    }
                    pi = t.GetProperty(parts[i]);
                    t = pi.PropertyType;
                    if (set && last)
                    {
                        list.Values[idx] = value;
                    }
                    cur = list.Values[idx];
                }
            }
            ok = true;
            return cur;
        }
    }
}
