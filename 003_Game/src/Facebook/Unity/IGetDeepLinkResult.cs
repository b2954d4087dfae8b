/*
 * Declares a Facebook Unity result type that exposes a deep link string.
 */
namespace Facebook.Unity
{
    public interface IGetDeepLinkResult : IResult
    {
        string DeepLink { get; }
    }
}
