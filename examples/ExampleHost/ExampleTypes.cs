// The example's custom node types: the runtime classes the host registers for its custom generators, modifiers and payloads.
using System;
using System.Collections.Generic;

using Havok;

namespace ExampleHost
{
    public enum BlendMode
    {
        BLEND_LINEAR,
        BLEND_SMOOTH,
        BLEND_ADDITIVE,
    }

    /// <summary>
    /// The values are distinct powers of two, so they combine bitwise. For example, FLAG_SYNC |
    /// FLAG_LOOP is 5, and FLAG_NONE is the empty set.
    /// </summary>
    [Flags]
    public enum BlendFlags
    {
        FLAG_NONE = 0,
        FLAG_SYNC = 1,
        FLAG_MIRROR = 2,
        FLAG_LOOP = 4,
    }

    public class BlendSettings
    {
        [hkRangeReal(0.0f, 10.0f, 0.0f, 2.0f)]
        public float m_duration { get; set; }
        public bool m_loop { get; set; }
    }

    /// <summary>
    /// One parameter of each kind the editor handles.
    /// </summary>
    public class BlendGenerator : hkbGenerator
    {
        /// <summary>
        /// The default of 0.5 given in the attribute does not set the property, which still starts
        /// at 0 when the object is built.
        /// </summary>
        [hkRangeReal(0.0f, 1.0f, 0.0f, 1.0f), hkDescription("How much of the child is blended in."), hkDefault(0.5f)]
        public float m_blendWeight { get; set; }
        [hkRangeInt32(0, 10, 0, 5), hkUi("Repeat Count")]
        public int m_count { get; set; }
        public string m_label { get; set; }
        public bool m_enabled { get; set; }
        public BlendMode m_mode { get; set; }
        public BlendFlags m_flags { get; set; }
        [hkbRole(hkbRoleAttribute.Role.ROLE_EVENT_ID)]
        public int m_event { get; set; }
        public hkbEventPayload m_payload { get; set; }
        [hkbRole(hkbRoleAttribute.Role.ROLE_VARIABLE_INDEX)]
        public int m_variableIndex { get; set; }
        [hkbRole(hkbRoleAttribute.Role.ROLE_ATTRIBUTE_INDEX)]
        public int m_attributeIndex { get; set; }
        [hkbRole(hkbRoleAttribute.Role.ROLE_BONE_INDEX)]
        public short m_boneIndex { get; set; }
        /// <summary>
        /// This differs from m_boneIndex only by FLAG_RAGDOLL on the same role.
        /// </summary>
        [hkbRole(hkbRoleAttribute.Role.ROLE_BONE_INDEX, hkbRoleAttribute.FlagBits.FLAG_RAGDOLL)]
        public short m_ragdollBoneIndex { get; set; }
        public object m_userData { get; set; }
        public hkbGenerator m_child { get; set; }
        public hkbModifier m_modifier { get; set; }
        /// <summary>
        /// These members start out as objects rather than null, and m_stages starts with two
        /// settings entries.
        /// </summary>
        public hkQuaternionProxy m_rotation { get; set; } = new hkQuaternionProxy();
        public hkVector4Proxy m_offset { get; set; } = new hkVector4Proxy();
        public BlendSettings m_settings { get; set; } = new BlendSettings();
        public List<BlendSettings> m_stages { get; set; } = new List<BlendSettings> { new BlendSettings(), new BlendSettings() };
        public hkbBoneWeightArray m_boneWeights { get; set; } = new hkbBoneWeightArray();
        /// <summary>
        /// Starts empty, unlike m_child, which starts null.
        /// </summary>
        public List<hkbGenerator> m_children { get; set; } = new List<hkbGenerator>();
        [hkbRole(hkbRoleAttribute.Role.ROLE_DEFAULT, hkbRoleAttribute.FlagBits.FLAG_OUTPUT)]
        public float m_outputWeight { get; set; }
    }

    public class ClipGenerator : hkbGenerator
    {
        public string m_clipName { get; set; }
        [hkRangeReal(-10.0f, 10.0f, 0.0f, 2.0f)]
        public float m_playbackSpeed { get; set; } = 1.0f;
    }

    public class EventId
    {
        [hkbRole(hkbRoleAttribute.Role.ROLE_EVENT_ID)]
        public int m_id { get; set; } = -1;
    }

    /// <summary>
    /// The nesting runs like this: SequenceModifier holds EventSequence lists, each EventSequence
    /// holds EventInSequence entries, and each entry pairs an EventId with a time.
    /// </summary>
    public class EventInSequence
    {
        public EventId m_event { get; set; } = new EventId();
        public float m_time { get; set; }
    }

    public class EventSequence
    {
        public List<EventInSequence> m_events { get; set; } = new List<EventInSequence>();
    }

    public class VariableSample
    {
        public float m_time { get; set; }
        public float m_value { get; set; }
    }

    public class RealVariableSequence
    {
        [hkbRole(hkbRoleAttribute.Role.ROLE_VARIABLE_INDEX)]
        public int m_variableIndex { get; set; } = -1;
        public List<VariableSample> m_samples { get; set; } = new List<VariableSample>();
    }

    public class SequenceModifier : hkbModifier
    {
        /// <summary>
        /// Starts with one empty EventSequence, while the real-variable list below starts empty.
        /// </summary>
        public List<EventSequence> m_eventSequencedData { get; set; } = new List<EventSequence> { new EventSequence() };
        public List<RealVariableSequence> m_realVariableSequencedData { get; set; } = new List<RealVariableSequence>();
    }

    public class TwistModifier : hkbModifier
    {
        [hkRangeReal(-180.0f, 180.0f, -90.0f, 90.0f)]
        public float m_angle { get; set; }
    }

    public class StringPayload : hkbEventPayload
    {
        public string m_data { get; set; }
    }
}
