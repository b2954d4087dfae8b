/*
 * A marker attribute with no properties; only its presence can be checked.
 */
using System;

public class TimeEditorAttribute : Attribute {
    public TimeEditorAttribute() { }
}
