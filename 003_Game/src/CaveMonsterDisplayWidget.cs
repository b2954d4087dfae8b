/*
 * Extends the base monster display setup. It waits for the base coroutine to finish, then replaces
 * the rotating texture's material with one built from the alpha-mask shader and binds the mask
 * texture to its "_Mask" slot.
 */
using System.Collections;
using Game;
using UnityEngine;
using Sirenix.OdinInspector;

public class CaveMonsterDisplayWidget : MonsterDisplayWidget
{
    [ShowInInspector] public UITexture rotatingSprite;
    [ShowInInspector] public Shader rotatingAlphaMaskShader;
    [ShowInInspector] public Texture alphaMask;

    protected override IEnumerator SetupMonsterAnim(EntityStatic entityStatic)
    {
        yield return StartCoroutine(base.SetupMonsterAnim(entityStatic));

        //need to remake the material before you can apply the alpha mask
        Texture tx = rotatingSprite.mainTexture;
        // The texture read before this swap is put back on the next line, so the new material
        // shows the same image as before.
        rotatingSprite.material = new Material(rotatingAlphaMaskShader);
        rotatingSprite.mainTexture = tx;

        rotatingSprite.material.SetTexture("_Mask", alphaMask);
    }

}
