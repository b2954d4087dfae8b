/*
 * Declares a parameterless attribute that carries no data.
 */
using System;

public class CommandChooserAttribute : System.Attribute
{

    public CommandChooserAttribute()
    {
    }

}
