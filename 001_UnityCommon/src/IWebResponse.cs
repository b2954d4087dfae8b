/// <summary>
/// A server's answer to a web request: the HTTP status and the body.
/// </summary>
public interface IWebResponse
{
    long status { get; }

    byte[] Bytes { get; }
}
