/*
 * Holds public references to a menu tab's backing and icon objects.
 */
using UnityEngine;

public class MenuTab : MonoBehaviour 
{
	public GameObject backing;
	public GameObject icon;
}
