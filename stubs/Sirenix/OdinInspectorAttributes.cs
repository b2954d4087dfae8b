// Stands in for the Odin Inspector (Sirenix.OdinInspector) attributes. They only tell the Unity
// editor's inspector how to draw a member, so here they just keep the values they are given.
using System;

namespace Sirenix.OdinInspector
{
    public enum TitleAlignments
    {
        Left
    }

    public enum InfoMessageType
    {
        Error
    }

    /// <summary>
    /// Keeps an attribute on a list itself rather than on each of its elements.
    /// </summary>
    public class DontApplyToListElementsAttribute : Attribute
    {
    }

    public class ShowInInspectorAttribute : Attribute
    {
    }

    public class HideMonoScriptAttribute : Attribute
    {
    }

    public class ReadOnlyAttribute : Attribute
    {
    }

    public class AssetsOnlyAttribute : Attribute
    {
    }

    public class ButtonAttribute : Attribute
    {
    }

    public class DisableInPlayModeAttribute : Attribute
    {
    }

    public class HideInPlayModeAttribute : Attribute
    {
    }

    public class HideInEditorModeAttribute : Attribute
    {
    }

    public class HideLabelAttribute : Attribute
    {
    }

    public class EnumToggleButtonsAttribute : Attribute
    {
    }

    public class FilePathAttribute : Attribute
    {
    }

    public class PropertyOrderAttribute : Attribute
    {
        public float Order { get; private set; }

        public PropertyOrderAttribute(float order)
        {
            Order = order;
        }
    }

    public class LabelTextAttribute : Attribute
    {
        public string Text { get; private set; }

        public LabelTextAttribute(string text)
        {
            Text = text;
        }
    }

    public class LabelWidthAttribute : Attribute
    {
        public float Width { get; private set; }

        public LabelWidthAttribute(float width)
        {
            Width = width;
        }
    }

    public class FoldoutGroupAttribute : Attribute
    {
        public string GroupName { get; private set; }
        public float Order { get; private set; }

        public FoldoutGroupAttribute(string groupName, float order = 0)
        {
            GroupName = groupName;
            Order = order;
        }
    }

    public class TabGroupAttribute : Attribute
    {
        public string TabName { get; private set; }

        public TabGroupAttribute(string tab)
        {
            TabName = tab;
        }
    }

    public class HorizontalGroupAttribute : Attribute
    {
        public float Width { get; private set; }
        public int MarginLeft { get; private set; }
        public int MarginRight { get; private set; }
        public float Order { get; private set; }

        public HorizontalGroupAttribute(float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0)
        {
            Width = width;
            MarginLeft = marginLeft;
            MarginRight = marginRight;
            Order = order;
        }
    }

    /// <summary>
    /// Shows a member only while the named member is true.
    /// </summary>
    public class ShowIfAttribute : Attribute
    {
        public string MemberName { get; private set; }
        public bool Animate { get; private set; }

        public ShowIfAttribute(string memberName, bool animate = true)
        {
            MemberName = memberName;
            Animate = animate;
        }
    }

    /// <summary>
    /// Calls the named method when the member's value is changed in the inspector.
    /// </summary>
    public class OnValueChangedAttribute : Attribute
    {
        public string MethodName { get; private set; }
        public bool IncludeChildren { get; private set; }

        public OnValueChangedAttribute(string methodName, bool includeChildren = false)
        {
            MethodName = methodName;
            IncludeChildren = includeChildren;
        }
    }

    /// <summary>
    /// Offers the values of the named member as a dropdown.
    /// </summary>
    public class ValueDropdownAttribute : Attribute
    {
        public string MemberName { get; private set; }

        public ValueDropdownAttribute(string memberName)
        {
            MemberName = memberName;
        }
    }

    public class PropertyRangeAttribute : Attribute
    {
        public double Min { get; private set; }
        public double Max { get; private set; }

        public PropertyRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// Shows the message while the named condition method returns false.
    /// </summary>
    public class ValidateInputAttribute : Attribute
    {
        public string Condition { get; private set; }
        public string DefaultMessage { get; private set; }
        public InfoMessageType MessageType { get; private set; }

        public ValidateInputAttribute(string condition, string defaultMessage, InfoMessageType messageType)
        {
            Condition = condition;
            DefaultMessage = defaultMessage;
            MessageType = messageType;
        }
    }
}
