/*
 * Loads a gene's icon and tints its icon, frame and backing by adding the given color, so repeated
 * Tint calls accumulate.
 */
using UnityEngine;

public class GeneEntryScript : MonoBehaviour 
{
    public UI2DSprite icon;
    public UI2DSprite frame;
    public UI2DSprite backing;

    public void Init(Game.Shared.MonsterGene gene)
    {
        icon.load(gene.IconRef);
    }

    public void Tint(Color color)
    {
        icon.color += color;
        frame.color += color;
        backing.color += color;
    }
}
