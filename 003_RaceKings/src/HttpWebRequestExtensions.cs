/*
 * Formats an HttpWebRequest as raw HTTP text: a request line with the method, the path and query,
 * and the protocol version, then a Host line, then each header as "name: value" in collection
 * order.
 */
using System;
using System.Collections.Generic;
using System.Net;

public static class HttpWebRequestExtensions
{
    public static string DumpHeaders(this HttpWebRequest request)
    {
        List<string> headers = new List<string>();

        Uri requestUri = request.RequestUri;
        headers.AddFormat("{0} {1} HTTP/{2}", request.Method, requestUri.PathAndQuery, request.ProtocolVersion);
        string host = requestUri.Host;
        // The port is added only when it is not the scheme's default, so port 8080 gives
        // "host:8080", while port 80 on http gives just "host".
        if (!requestUri.IsDefaultPort)
        {
            host += ":{0}".Args(requestUri.Port);
        }
        headers.AddFormat("Host: {0}", host);

        WebHeaderCollection headerCollection = request.Headers;
        WebHeaderCollection.KeysCollection keys = request.Headers.Keys;

        for (int i = 0; i < headerCollection.Count; i++)
        {
            headers.AddFormat("{0}: {1}", keys[i], headerCollection[i]);
        }

        return headers.Join("\n");
    }
}
