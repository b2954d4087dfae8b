/// <summary>
/// Opens the privacy policy through Application.OpenURL. The address is read from localization
/// under privacyPolicyRefId, so each language can point to its own page.
/// </summary>
public class PrivacyPolicyButton : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    [DataBindingName]
    [Sirenix.OdinInspector.ShowInInspector, Sirenix.OdinInspector.PropertyOrder(-2), Sirenix.OdinInspector.LabelText("Policy Ref ID")]
    [Localization.QUANEROKey(typeof(string))]
    public string privacyPolicyRefId;

    public void ViewPrivacyPolicy()
    {
        UnityEngine.Application.OpenURL(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(privacyPolicyRefId));
    }
}
