// Stands in for the Odin Inspector (Sirenix.OdinInspector) attributes. They only tell the Unity
// editor's inspector how to draw a member, so here they take their arguments and keep nothing.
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
        public PropertyOrderAttribute(float order)
        {
        }
    }

    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text)
        {
        }
    }

    public class LabelWidthAttribute : Attribute
    {
        public LabelWidthAttribute(float width)
        {
        }
    }

    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0)
        {
        }
    }

    public class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tab)
        {
        }
    }

    public class HorizontalGroupAttribute : Attribute
    {
        public HorizontalGroupAttribute(float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0)
        {
        }
    }

    /// <summary>
    /// Shows a member only while the named member is true.
    /// </summary>
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string memberName, bool animate = true)
        {
        }
    }

    /// <summary>
    /// Calls the named method when the member's value is changed in the inspector.
    /// </summary>
    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string methodName, bool includeChildren = false)
        {
        }
    }

    /// <summary>
    /// Offers the values of the named member as a dropdown.
    /// </summary>
    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string memberName)
        {
        }
    }

    public class PropertyRangeAttribute : Attribute
    {
        public PropertyRangeAttribute(double min, double max)
        {
        }
    }

    /// <summary>
    /// Shows the message while the named condition method returns false.
    /// </summary>
    public class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition, string defaultMessage, InfoMessageType messageType)
        {
        }
    }
}
