/*
 * Copies the serialized fillAmount, kept between 0 and 1, onto the required UI2DSprite every
 * frame, including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(UI2DSprite))]
public class AnimatedFill : MonoBehaviour
{
    private UI2DSprite mWidget;
    [Range(0, 1)] public float fillAmount = 1f;

    private void Awake()
    {
        mWidget = GetComponent<UI2DSprite>();
    }

    private void Update()
    {
        mWidget.fillAmount = fillAmount;
    }
}
