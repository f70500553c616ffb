/*
 * Sends a synchronous HTTP request described by an HttpRequestData and returns success plus a text
 * result: the response body on success, or an error description on failure. SendHttpRequest
 * configures the request and writes its body, then GetHttpResponse reads the reply.
 */
using UnityEngine;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public static class HttpRequest 
{
    /// <summary>
    /// Returns true only when GetResponse succeeds. A 401 gives "unauthorized", other HTTP errors
    /// give the status name, a newline and the error body, a WebException without an HTTP response
    /// gives its message, and any other exception gives null.
    /// </summary>
    private static bool GetHttpResponse(HttpWebRequest request, out string data)
    {
        HttpWebResponse response = null;

        try
        {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException webEx)
        {
            using (var errResponse = webEx.Response as HttpWebResponse)
            {
                if (errResponse != null)
                {
                    if (errResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        data = "unauthorized";
                        return false;
                    }
                    else
                    {
                        string errorResult = string.Empty;
                        using (Stream s = errResponse.GetResponseStream())
                        using (StreamReader reader = new StreamReader(s))
                        {
                            errorResult = reader.ReadToEnd();
                        }

                        data = errResponse.StatusCode.ToString() + "\n" + errorResult;
                        return false;
                    }
                }
            }

            data = webEx.Message;
            return false;
        }
        catch
        {
            data = null;
            return false;
        }        

        StreamReader responseReader = new StreamReader(response.GetResponseStream());
        data = responseReader.ReadToEnd();
        response.Close();
        
        return true;
    }

    public static bool SendHttpRequest(string url, HttpRequestData data, out string result)
    {
        // Only accept certificates that pass validation
        if (url.Contains("https://"))
        {
            // The callback is set on ServicePointManager, so it is process-wide and stays in place
            // for later requests, not just this one.
            ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback
            (
                delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                }
            );
        }
        
        // Create request
        HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
        request.Method = data.method;

        // Add headers 
        if (data.headers != null)
        {
            foreach (var pair in data.headers)
            {
                request.Headers.Add(pair.Key, pair.Value);
            }
        }

        if (!string.IsNullOrEmpty(data.contentType))
        {
            request.ContentType = data.contentType;
            if (data.contentType.Contains("octet-stream"))
            {
                // Timeout is in milliseconds, so this is 100 seconds.
                request.Timeout = 100 * 1000; // Give big requests more time to finish
            }
        }

        // Add payload, if any
        if (data.payload != null)
        {
            byte[] raw = data.payload;
            // ContentLength is set before the request stream is opened.
            request.ContentLength = raw.Length;

            try
            {
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(raw, 0, raw.Length);
                }
            }
            catch (Exception ex)
            {
                // If opening or writing the stream fails, this returns false with the message and
                // no response is read.
                result = "Couldn't get request stream: " + ex.Message;
                return false;
            }
        }

        return GetHttpResponse(request, out result);
    }

    /// <summary>
    /// Defaults to a GET with no body; headers starts empty, and a null headers value is skipped.
    /// </summary>
    public class HttpRequestData
    {
        public string method = "GET";
        public string contentType;
        public byte[] payload;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
    }
}
