// Engine stand-in (not Unity itself): the inspector and serialization attributes the scripts use.
using System;

namespace UnityEngine
{
    /// <summary>Instantiate copies a private field that has it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class SelectionBaseAttribute : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName; }

    /// <summary>AddComponent adds the required component first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAs : Attribute { public FormerlySerializedAs(string oldName) { } }
}
