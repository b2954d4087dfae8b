/*
 * Shows one currency reward as a 50x50 icon and a "+ amount" label in the given gradient and
 * effect colors. It anchors itself directly below the previous currency reward or, when there is
 * none, to the top of its parent.
 */
using UnityEngine;
using Game;

public class QuestRewardCurrencyScript : MonoBehaviour
{
    public UI2DSprite icon;
    public UILabel label;

    public void Init(InventoryEntity rewardEntity, long rewardQuantity, Color textTopGradient, Color textBottomGradient, Color effect)
    {
        icon.load(rewardEntity.getStaticData().IconRef);
        icon.gameObject.GetComponent<UIWidget>().SetDimensions(50, 50);
        label.text = "+ " + rewardQuantity.ToString();

        label.depth = 1;

        label.gradientTop = textTopGradient;
        label.gradientBottom = textBottomGradient;
        label.effectColor = effect;
    }

    /// <summary>
    /// In NGUI a relative value of 0 is the target's bottom edge and 1 its top. With an anchor, the
    /// widget spans the anchor's width, with its top on the anchor's bottom edge and its bottom one
    /// anchor height lower. For example, an anchor 40 high places the bottom 40 below that edge.
    /// Without one, it hangs from the parent's top edge at its own height. Anchors update only on
    /// start.
    /// </summary>
    public void AnchorReward(GameObject anchor)
    {
        UIWidget widget = GetComponent<UIWidget>();

        if (anchor != null)
        {
            float anchorHeight = -anchor.GetComponent<UIWidget>().height;
            Transform anchorTransform = anchor.transform;

            widget.leftAnchor.Set(anchorTransform, 0.0f, 0.0f);
            widget.rightAnchor.Set(anchorTransform, 1.0f, 0.0f);
            widget.topAnchor.Set(anchorTransform, 0.0f, 0.0f);
            widget.bottomAnchor.Set(anchorTransform, 0.0f, anchorHeight);

            widget.updateAnchors = UIWidget.AnchorUpdate.OnStart;
        }
        else
        {
            float currentHeight = -gameObject.GetComponent<UIWidget>().height;
            Transform anchorTransform = transform.parent;

            widget.leftAnchor.Set(anchorTransform, 0.0f, 0.0f);
            widget.rightAnchor.Set(anchorTransform, 1.0f, 0.0f);
            widget.topAnchor.Set(anchorTransform, 1.0f, 0.0f);
            widget.bottomAnchor.Set(anchorTransform, 1.0f, currentHeight);

            widget.updateAnchors = UIWidget.AnchorUpdate.OnStart;
        }
    }
}
