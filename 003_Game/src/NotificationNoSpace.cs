/*
 * Deselects the target, opens its craft menu when it is a UIStructure, then closes this
 * notification.
 */
using UnityEngine;

public class NotificationNoSpace : NotificationScript
{
    public void SelectTarget()
    {
        if (target != null)
        {
            target.Deselect();

            if (target is UIStructure)
            {
                (target as UIStructure).PushCraftMenu();
            }
        }

        Pop();
    }
}
