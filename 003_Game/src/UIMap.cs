using UnityEngine;

/// <summary>
/// Marks the island's map object; the Grid opens the mastery menu when it is touched.
/// </summary>
public class UIMap : MonoBehaviour
{
}
