/*
 * Gives a sprite renderer a pick colour encoded from a numeric ID and applies it only while
 * SelectPerPixelManager renders its picking pass, restoring the renderer's default property block
 * afterwards. Enabling subscribes to those pass events; disabling or destroying unsubscribes and
 * releases any generated ID.
 */
using UnityEngine;
using UnityCommon.PolyManager2D;

/// <summary>
/// Use to select a sprite in the OnGUI pass by rendering off screen
/// </summary>
public class SpritePicker : MonoBehaviour
{
	SpriteRenderer spriteRenderer;
	MaterialPropertyBlock materialPropertyBlock;
	MaterialPropertyBlock defaultPropertyBlock;

	uint pickId;

	static bool IsQuitting = false;
	public uint PickId
	{
		get{ return pickId; }
		set{ 
			pickId = value;
			// Rebuilds the property blocks so the new ID's colour takes effect.
			UpdatePicking();
		}
	}

	public UIGameEntity targetEntity;
	public bool generateId;
	
	private void Select()
	{
		if(targetEntity)
		{
			targetEntity.Select();
		}
	}
	
	private void BeginDrag()
	{
		if(targetEntity)
		{
			targetEntity.BeginDrag();
		}
	}
	
	public void UpdatePicking(){

		spriteRenderer = GetComponent<SpriteRenderer>();
		// Materials whose name lacks Anim2D are replaced with a new Anim2D/Normal material.
		if(!spriteRenderer.material.name.Contains("Anim2D"))
		{
			spriteRenderer.material = new Material(Shader.Find("Anim2D/Normal"));
		}

		materialPropertyBlock = new MaterialPropertyBlock();
		defaultPropertyBlock = new MaterialPropertyBlock();
		// The renderer's current block is kept as the default to restore after each pick pass.
		spriteRenderer.GetPropertyBlock(defaultPropertyBlock);

		// Only when no ID is set and generateId is on; the PickId setter reruns this method with
		// the new ID.
		if(pickId == 0 && generateId) {
			PickId = PickIDGenerator.GenerateIDForGameObject(gameObject);
		}
		
		byte r, g, b;
		PickIDGenerator.renderid_2_color(pickId, out r, out g, out b);
		
		// Each ID byte is scaled to the 0 to 1 range, with full alpha.
		Color color = new Color(r / 255f,g / 255f,b / 255f,1.0f);
		materialPropertyBlock.SetColor("_PickColor",color);
	}

	private void Init()
	{
		UpdatePicking();
		SelectPerPixelManager.Instance.OnPickRenderStart += OnPickRenderStart;
		SelectPerPixelManager.Instance.OnPickRenderEnd += OnPickRenderEnd;
	}

	private void OnPickRenderStart()
	{
		spriteRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	private void OnPickRenderEnd()
	{
		spriteRenderer.SetPropertyBlock(defaultPropertyBlock);
	}

	private void OnApplicationQuit()
	{
		IsQuitting = true;
	}

	private void Cleanup()
	{
		if(SelectPerPixelManager.Exists) {
			SelectPerPixelManager.Instance.OnPickRenderStart -= OnPickRenderStart;
			SelectPerPixelManager.Instance.OnPickRenderEnd -= OnPickRenderEnd;
		}
		// Only generated IDs are released, and zeroing lets a later enable generate a fresh one.
		if(pickId != 0 && generateId){
			PickIDGenerator.ReleaseID(pickId);
			pickId = 0;
		}
	}
	private void OnEnable(){
		Init();
	}

	private void OnDisable(){
		Cleanup();
	}

	private void OnDestroy(){
		Cleanup();
	}
}
