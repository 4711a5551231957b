// Stand-in for Sirenix Odin Inspector: its inspector attributes (no effect here) and SerializedScriptableObject.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Only Info is defined here, while Odin's enum also has None, Warning and Error.
    /// </summary>
    public enum InfoMessageType { Info }

    /// <summary>
    /// This class is empty here and adds no Odin serialization, so it acts as a plain
    /// ScriptableObject.
    /// </summary>
    public abstract class SerializedScriptableObject : ScriptableObject {}

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, object optionalValue) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LabelWidthAttribute : Attribute
    {
        public LabelWidthAttribute(float width) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IndentAttribute : Attribute
    {
        public IndentAttribute(int indentLevel = 1) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class InlinePropertyAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public class HideLabelAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public class SuffixLabelAttribute : Attribute
    {
        public SuffixLabelAttribute(string label, bool overlay) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class InlineButtonAttribute : Attribute
    {
        public InlineButtonAttribute(string action, string label) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public class InfoBoxAttribute : Attribute
    {
        public string VisibleIf;

        public InfoBoxAttribute(string message, InfoMessageType infoMessageType) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) {}
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DontApplyToListElementsAttribute : Attribute {}
}
