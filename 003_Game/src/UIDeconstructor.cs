/*
 * Selecting this structure opens the volcano menu, which targets it.
 */
using UnityEngine;

public class UIDeconstructor : UIStructure
{
    public override void Select()
    {
        base.Select();

        activeMenu = UIManager.Instance.PushMenu("menu_volcano");
        activeMenu.GetComponent<MenuScript>().target = this;
        activeMenu.GetComponent<MenuScript>().Init();
    }
}
