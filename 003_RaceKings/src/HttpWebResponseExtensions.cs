/*
 * Formats an HttpWebResponse as raw HTTP text: a status line, then each response header as "name:
 * value" in collection order.
 */
using System.Collections.Generic;
using System.Net;

public static class HttpWebResponseExtensions {
    public static string DumpHeaders(this HttpWebResponse response) {
        List<string> headers = new List<string>();

        // The cast prints the status code as a number, such as 404, rather than the enum name.
        headers.AddFormat("HTTP/{0} {1} {2}", response.ProtocolVersion, (int)response.StatusCode, response.StatusDescription);

        WebHeaderCollection headerCollection = response.Headers;
        WebHeaderCollection.KeysCollection keys = response.Headers.Keys;

        for (int i = 0; i < headerCollection.Count; i++)
        {
            headers.AddFormat("{0}: {1}", keys[i], headerCollection[i]);
        }

        return headers.Join("\n");
    }
}
