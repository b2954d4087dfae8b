/*
 * Touch handling for entities drawn by a single mesh renderer. Poke animations scale the model
 * root, and selection uses that one renderer.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections;

using DG.Tweening;
using System.Collections.Generic;

public class UIMeshRendererTouchable : UIEntityTouchable {

    public GameObject modelRoot;
    public MeshRenderer meshRenderer;

    /// <summary>
    /// Start replaces the base Start without calling it. It fetches the entity, subscribes to
    /// selection and caches the renderers itself.
    /// </summary>
    protected override void Start(){
        ent = GetUIGameEntity();
        SubscribeToSelectionDelegates();
        // If no shaders are assigned, they are looked up by name.
        if( selectShader == null ) {
            selectShader = Shader.Find( "Unlit/Texture+Selected" );
        }
        if( movingShader == null ) {
            movingShader = Shader.Find( "Unlit/Texture" );
        }

        renderer_ = GetRenderers();
    }

    protected override IEnumerator DoPokeAnim(){
        float elasticity = .8F;
        int  vibrato = 8;
        float duration = .6f;
        Vector3 direction = new Vector3(.065F,-.1F,.065F);
        // The scale is reset to 1 before punching, so repeated pokes don't build on a scale left
        // over from a punch that was cut short.
        modelRoot.transform.localScale = new Vector3(1F,1F,1F);
        curTwin = DOTween.Punch( () => modelRoot.transform.localScale , x => modelRoot.transform.localScale = x , direction , duration , vibrato , elasticity );
        yield return curTwin.WaitForCompletion();
    }

    protected override Renderer[] GetRenderers () {
        // Selection and highlighting work on this one mesh renderer only.
        Renderer[] renderers = new Renderer[] {
            meshRenderer
        };
        return renderers;
    }
}
