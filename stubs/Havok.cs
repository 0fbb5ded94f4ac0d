// Stand-in for the behaviour engine's runtime (CLI) classes and reflection attributes (namespace Havok).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Havok
{
    public interface hkIGeneratorCLI
    {
    }

    public interface hkIModifierCLI
    {
    }

    /// <summary>
    /// Base of every runtime node. m_variableBindings maps a parameter path to the variable or
    /// character property bound to it.
    /// </summary>
    public class hkbNode
    {
        public Dictionary<string, object> m_variableBindings = new Dictionary<string, object>();
    }

    public class hkbGenerator : hkbNode, hkIGeneratorCLI
    {
    }

    public class hkbModifier : hkbNode, hkIModifierCLI
    {
    }

    public class hkbEventPayload : hkbNode
    {
    }

    public class hkbBoneWeightArray
    {
        public List<float> m_boneWeights { get; set; } = new List<float>();
    }

    public class hkbBoneIndexArray
    {
        [hkbRole(hkbRoleAttribute.Role.ROLE_BONE_INDEX)]
        public List<short> m_boneIndices { get; set; } = new List<short>();
    }

    public class hkVector4Proxy
    {
        public float x { get; set; }
        public float y { get; set; }
        public float z { get; set; }
        public float w { get; set; }
    }

    /// <summary>
    /// A quaternion keeps its components in m_vec; x, y, z and w reach them directly and are not
    /// shown as parameters of their own.
    /// </summary>
    public class hkQuaternionProxy
    {
        public hkVector4Proxy m_vec { get; set; } = new hkVector4Proxy { w = 1.0f };

        [Browsable(false)]
        public float x { get { return m_vec.x; } set { m_vec.x = value; } }
        [Browsable(false)]
        public float y { get { return m_vec.y; } set { m_vec.y = value; } }
        [Browsable(false)]
        public float z { get { return m_vec.z; } set { m_vec.z = value; } }
        [Browsable(false)]
        public float w { get { return m_vec.w; } set { m_vec.w = value; } }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkbRoleAttribute : Attribute
    {
        public enum Role
        {
            ROLE_DEFAULT,
            ROLE_BONE_INDEX,
            ROLE_EVENT_ID,
            ROLE_VARIABLE_INDEX,
            ROLE_ATTRIBUTE_INDEX,
        }

        [Flags]
        public enum FlagBits
        {
            FLAG_NONE = 0,
            FLAG_RAGDOLL = 1,
            FLAG_OUTPUT = 2,
            FLAG_NOT_VARIABLE = 4,
            FLAG_NOT_CHARACTER_PROPERTY = 8,
        }

        public Role m_role;
        public FlagBits m_flags;

        public hkbRoleAttribute(Role role, FlagBits flags = FlagBits.FLAG_NONE)
        {
            m_role = role;
            m_flags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkUiAttribute : Attribute
    {
        public string m_label;

        public hkUiAttribute(string label)
        {
            m_label = label;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkDescriptionAttribute : Attribute
    {
        public string m_string;

        public hkDescriptionAttribute(string text)
        {
            m_string = text;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkRangeRealAttribute : Attribute
    {
        public float m_absmin;
        public float m_absmax;
        public float m_softmin;
        public float m_softmax;

        public hkRangeRealAttribute(float absmin, float absmax, float softmin, float softmax)
        {
            m_absmin = absmin;
            m_absmax = absmax;
            m_softmin = softmin;
            m_softmax = softmax;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkRangeInt32Attribute : Attribute
    {
        public int m_absmin;
        public int m_absmax;
        public int m_softmin;
        public int m_softmax;

        public hkRangeInt32Attribute(int absmin, int absmax, int softmin, int softmax)
        {
            m_absmin = absmin;
            m_absmax = absmax;
            m_softmin = softmin;
            m_softmax = softmax;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class hkDefaultAttribute : Attribute
    {
        public object m_value;

        public hkDefaultAttribute(object value)
        {
            m_value = value;
        }
    }

    public static class Methods
    {
        /// <summary>
        /// A node is valid when every child generator and modifier slot is filled.
        /// </summary>
        public static bool isValid(hkbNode node, ref string error)
        {
            foreach (PropertyInfo pi in node.GetType().GetProperties())
            {
                if ((typeof(hkbGenerator).IsAssignableFrom(pi.PropertyType) || typeof(hkbModifier).IsAssignableFrom(pi.PropertyType))
                    && pi.GetValue(node, null) == null)
                {
                    error = pi.Name + " is not set.";
                    return false;
                }
            }
            return true;
        }
    }
}
