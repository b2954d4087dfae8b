/// <summary>
/// NGUI widget that holds particle systems among the UI widgets; its width and height are the
/// area its child particle systems emit in.
/// </summary>
public class UIParticleSystem : UIWidget
{
}
