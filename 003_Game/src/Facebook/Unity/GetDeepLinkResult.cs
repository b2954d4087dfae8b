/*
 * Wraps a deep-link result: after the base constructor runs on the raw result string, the
 * constructor copies the "deep_link" entry of ResultDictionary into DeepLink.
 */
namespace Facebook.Unity
{
    internal class GetDeepLinkResult : ResultBase, IGetDeepLinkResult
    {
        internal GetDeepLinkResult(string result) : base(result)
        {
            string deepLinkObject;
            // When ResultDictionary is null or has no "deep_link" entry, DeepLink stays null.
            if (this.ResultDictionary != null && Utilities.TryGetValue(
                this.ResultDictionary,
                "deep_link",
                out deepLinkObject))
            {
                this.DeepLink = deepLinkObject;
            }
        }

        public string DeepLink
        {
            get;
            private set;
        }
    }
}
