/*
 * Attachment for the upgrade button. It moves itself to the parent widget's corner, then enables
 * the bar's "ContextButton_Upgrade" button only if the selected structure has an upgrade command.
 * Its label shows only while that button is disabled.
 */
using UnityEngine;
using Game;

public class UpgradeButtonAttachment : ContextButtonAttachment {

    public UILabel label;
	private ContextBarScript contextBar;

    public override void Init(ContextBarScript contextBar, ContextBarButtonScript button) {
		this.contextBar = contextBar;

		// Offsets half the parent widget's width left and half its height up. A 200×100 parent
		// gives (-100, 50, 0).
		gameObject.transform.localPosition = new Vector3(-((float)this.transform.parent.GetComponent<UIWidget>().width/2f),((this.transform.parent.GetComponent<UIWidget>().height/2f)),0);

		 
		UIStructure playerStructure = null;


		var entity = contextBar.luaReplacement.SelectedEntity();

		if(entity is UIStructure){
			  UIStructure structure = entity as UIStructure;
			  playerStructure = structure;
		}
    
		         
        SetButtonEnabled(playerStructure.UpgradeCommand() != null);
    }

    private void SetButtonEnabled(bool enabled)
    {
        // The warning label is visible only when the button is disabled.
        label.gameObject.SetActive(!enabled);
        contextBar.SetButtonEnabled("ContextButton_Upgrade", enabled);
    }

  


}
