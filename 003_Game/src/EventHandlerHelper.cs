using System.Collections.Generic;

/// <summary>
/// A list of handlers that supports += and -= like an event, and lets the owner call the handlers
/// one by one by index. A handler added twice is called twice; -= removes one copy.
/// </summary>
public class EventHandlerHelper<T> where T : class
{
    private List<T> handlers = new List<T>();

    public int Count
    {
        get { return handlers.Count; }
    }

    public T this[int index]
    {
        get { return handlers[index]; }
    }

    public static EventHandlerHelper<T> operator +(EventHandlerHelper<T> helper, T handler)
    {
        if (handler != null)
        {
            helper.handlers.Add(handler);
        }
        return helper;
    }

    public static EventHandlerHelper<T> operator -(EventHandlerHelper<T> helper, T handler)
    {
        helper.handlers.Remove(handler);
        return helper;
    }
}
