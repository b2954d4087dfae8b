/// <summary>
/// Something that reacts to the Android back button once registered with AndroidInputRouter.
/// </summary>
public interface IAndroidBackHandleable
{
    /// <summary>
    /// False lets the press go to the handler registered before this one.
    /// </summary>
    bool CanHandlePress();

    void AndroidBackPressed();
}
