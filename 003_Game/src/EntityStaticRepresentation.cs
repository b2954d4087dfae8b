/*
 * Component that attaches an EntityStatic to a GameObject through a settable property.
 */
using Game;
using UnityEngine;

public class EntityStaticRepresentation : MonoBehaviour
{
    EntityStaticInfoWidget entityStaticInfoWidget;

    public EntityStatic EntityStatic { get; set; }
}
