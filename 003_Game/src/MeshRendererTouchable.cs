/*
 * Gives a mesh a per-object colour for pixel-based picking. An ID generated for the GameObject is
 * turned into a colour and stored as _PickColor in a MaterialPropertyBlock. The block is applied
 * only between the selection manager's pick-render start and end events, so normal rendering is
 * unaffected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using UnityCommon.PolyManager2D;

public class MeshRendererTouchable : MonoBehaviour
{

    public MeshRenderer meshRenderer;
    private uint pickId;
    private MaterialPropertyBlock materialPropertyBlock;
    public UIGameEntity referenceEntity;

	void Start()
    {
        Initialize();
    }

    void Initialize()
    {
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }


        if(referenceEntity == null)
        {
            referenceEntity = GetComponent<UIGameEntity>();

        }

        materialPropertyBlock = new MaterialPropertyBlock();
        pickId = UnityCommon.PolyManager2D.PickIDGenerator.GenerateIDForGameObject(gameObject);

        byte r,g,b;
        UnityCommon.PolyManager2D.PickIDGenerator.renderid_2_color(pickId, out r, out g, out b);
        // Each byte is scaled from 0–255 to 0–1, so 255 becomes 1.0, and alpha is fixed at 1.
        Color myColour = new Color((float)r / 255, (float)g / 255, (float)b / 255, 1.0f);

        materialPropertyBlock.SetColor("_PickColor", myColour);


        // These handlers are unsubscribed in OnDestroy so the manager stops calling into a
        // destroyed object.
        SelectPerPixelManager.Instance.OnPickRenderStart += OnPickRenderStart;
        SelectPerPixelManager.Instance.OnPickRenderEnd += OnPickRenderEnd;

    }

    protected void OnDestroy()
    {
        SelectPerPixelManager.Instance.OnPickRenderStart -= OnPickRenderStart;
        SelectPerPixelManager.Instance.OnPickRenderEnd -= OnPickRenderEnd;

    }

    private void OnPickRenderStart()
    {
        meshRenderer.SetPropertyBlock(materialPropertyBlock);
    }

    private void OnPickRenderEnd()
    {
        // Passing null removes the override, so the materials' own values render again.
        meshRenderer.SetPropertyBlock(null);
    }

    private void OnSelect()
    {
        Debug.Log("Object selected!");
    }
	    
}
