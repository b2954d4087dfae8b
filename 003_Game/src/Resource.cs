/*
 * Pairs a name with a sprite, both assigned in the Inspector.
 */
using UnityEngine;

public class Resource : MonoBehaviour
{
    public string name;
    public Sprite sprite;
}
