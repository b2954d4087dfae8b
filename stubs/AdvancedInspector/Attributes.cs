// Stands in for the AdvancedInspector editor package's attributes. They only describe how the
// Unity inspector draws a class or member, so here they keep only the values the project sets by name.
using System;

namespace AdvancedInspector
{
    /// <summary>
    /// Turns on the advanced inspector for a class.
    /// </summary>
    public class AdvancedInspectorAttribute : Attribute
    {
        public bool ShowScript { get; set; }

        public AdvancedInspectorAttribute()
        {
            ShowScript = true;
        }

        public AdvancedInspectorAttribute(bool inspectDefaultItems) : this()
        {
        }

        public AdvancedInspectorAttribute(bool inspectDefaultItems, bool showScript)
        {
            ShowScript = showScript;
        }
    }

    /// <summary>
    /// Shows a member in the inspector, ordered by Priority; with MethodName it is shown only while
    /// that method returns Condition.
    /// </summary>
    public class InspectAttribute : Attribute
    {
        public int Priority { get; set; }
        public string MethodName { get; set; }
        public bool Condition { get; set; }

        public InspectAttribute()
        {
            Condition = true;
        }

        public InspectAttribute(int priority) : this()
        {
            Priority = priority;
        }

        public InspectAttribute(string methodName) : this()
        {
            MethodName = methodName;
        }
    }

    /// <summary>
    /// Gives a member a display name and description.
    /// </summary>
    public class DescriptorAttribute : Attribute
    {
        public string Name { get; set; }

        public DescriptorAttribute()
        {
        }

        public DescriptorAttribute(string name)
        {
            Name = name;
        }

        public DescriptorAttribute(string name, string description)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Puts a member into a named, ordered group.
    /// </summary>
    public class GroupAttribute : Attribute
    {
        public string Name { get; set; }
        public int Priority { get; set; }

        public GroupAttribute(string name)
        {
            Name = name;
        }

        public GroupAttribute(string name, int priority)
        {
            Name = name;
            Priority = priority;
        }
    }

    /// <summary>
    /// Lets an object or list member unfold in place.
    /// </summary>
    public class ExpandableAttribute : Attribute
    {
    }

    /// <summary>
    /// Draws a member with the named field editor.
    /// </summary>
    public class FieldEditorAttribute : Attribute
    {
        public FieldEditorAttribute(string type)
        {
        }
    }

    /// <summary>
    /// Shows a member without letting it be edited.
    /// </summary>
    public class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>
    /// Draws a title above a member.
    /// </summary>
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title)
        {
        }
    }

    /// <summary>
    /// Base of attributes that pick a custom field drawer.
    /// </summary>
    public abstract class FieldAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field attribute that applies to each item of a list rather than to the list.
    /// </summary>
    public interface IListAttribute
    {
    }
}
