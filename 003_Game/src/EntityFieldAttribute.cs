/*
 * Holds a Type for an inspector field attribute, falling back to Game.EntityStatic when no type is
 * given.
 */
using System;
using AdvancedInspector;

public class EntityFieldAttribute : FieldAttribute, IListAttribute
{
    private Type type;
    public EntityFieldAttribute(Type type = null)
    {
        if (type == null)
        {
            type = typeof(Game.EntityStatic);
        }
        this.type = type;
    }
    public Type Type
    {
        get { return type; }
        set { type = value; }
    }
}
