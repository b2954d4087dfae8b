using System;

/// <summary>
/// A finished web request as its result handlers see it: the server's response, or the exception
/// that stopped the request. Either may be null.
/// </summary>
public interface IWebRequest
{
    IWebResponse response { get; }

    Exception exception { get; }
}
