/*
 * Builds and sends one HTTP request to the cloud service. The constructor fixes the base URL and
 * resource path; callers then set Method, SetAuthorization, ClientInfo and Parameters, and one
 * Execute method sends the request. Every Execute method builds the URI, adds the X-WELTADORCloud
 * authorization and app headers from that stored state, throws if no method was set, and returns
 * or parses the response. The body is the built-in Call for ExecuteRequest() (except for GET and
 * HEAD), a caller's byte array for ExecuteRequest(byte[]), the resource as JSON for
 * ExecuteCloudRequest, and nothing for the binary request. ExecuteRequest(byte[]) and the two
 * wrapper methods pass WebExceptions through TransformException; ExecuteRequest() and the
 * Unhandled methods let them through as thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Weltador.Cloud.ObjectModel;
using Newtonsoft.Json;
using System.Text;

namespace Weltador.Cloud.Downlink.Interface
{
    internal class CallRequest
    {
        /// <summary>
        /// Request body for ExecuteRequest() only; the constructor creates it empty, and callers
        /// reach it through the Call property to fill it before sending.
        /// </summary>
        private Call mCall;
        private String mBaseUrl;
        private String mResourcePath;
        /// <summary>
        /// Stays null until the Method setter runs; every Execute method throws ArgumentException
        /// while it is null or empty.
        /// </summary>
        private String mMethod;
        /// <summary>
        /// Holds the full header value built by SetAuthorization, prefix included; when it is null
        /// or empty, no authorization header is sent.
        /// </summary>
        private String mAuthorizationHeader;
        /// <summary>
        /// Pairs that both ExecuteRequest overloads and the binary request put in the query string;
        /// ExecuteCloudRequest does not read them.
        /// </summary>
        private Dictionary<String, String> mParameters;

        public Call Call
        {
            get { return mCall; }
        }

        /// <summary>
        /// Returns the field itself, so entries added through this property appear in the next
        /// request.
        /// </summary>
        public Dictionary<String, String> Parameters
        {
            get
            {
                return mParameters;
            }
        }

        /// <summary>
        /// Base URL and resource path concatenated as given, without the query parameters and with
        /// no slash inserted between them.
        /// </summary>
        public String URL
        {
            get
            {
                return mBaseUrl + mResourcePath;
            }
        }

        // The http method, eg. GET, POST, PUT or DELETE.
        public String Method
        {
            set
            {
                mMethod = value;
            }
        }

        /// <summary>
        /// Optional; when null, the app header is left out, and so are the locale and protocol
        /// headers of the cloud requests.
        /// </summary>
        public ClientInfo ClientInfo { get; set; }
        

        internal CallRequest(String baseUrl, String resourcePath)
        {
            mBaseUrl = baseUrl;
            mResourcePath = resourcePath;
            mCall = new Call();
            mParameters = new Dictionary<String, String>();
        }

        /// <summary>
        /// Only records the value; nothing is sent until an Execute method runs. For example,
        /// Session with "abc" gives "session:abc". A later call replaces the value, and an
        /// unmatched enum value leaves the earlier one in place.
        /// </summary>
        public void SetAuthorization(AuthenticationType type, String value)
        {
            switch (type)
            {
                case AuthenticationType.Authentication:
                    mAuthorizationHeader = "authenticate:" + value;
                    break;
                case AuthenticationType.Session:
                    mAuthorizationHeader = "session:" + value;
                    break;
                case AuthenticationType.AuthenticatorToken:
                    mAuthorizationHeader = "authenticator-token:" + value;
                    break;
                default:
                    break;
            }

        }

        public HttpWebResponse ExecuteRequest()
        {
            // Setting UriBuilder.Query below replaces any query already present in the base URL or
            // resource path.
            UriBuilder u = new UriBuilder(mBaseUrl + mResourcePath);
            String q = "";
            
            // save parameters in query part of URI
            foreach (KeyValuePair<String, String> p in mParameters) {
                // Keys and values go in as given: {a:1, b:2} gives "a=1&b=2&", and TrimEnd then
                // drops the trailing separator. With no parameters, the query stays empty.
                q += p.Key + "=" + p.Value + "&";
            }

            q = q.TrimEnd('&');
            u.Query = q;
            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(u.Uri);

            if (!String.IsNullOrEmpty(mAuthorizationHeader)) {
                request.Headers.Add("X-WELTADORCloud-Authorization", mAuthorizationHeader);
            }

            if (ClientInfo != null)
            {
                request.Headers.Add("X-WELTADORCloud-App", this.HeaderValue(ClientInfo));
            }

            if (String.IsNullOrEmpty(mMethod))
            {
                throw new ArgumentException("The HttpMethod property has been left empty. Specify a method");
            }
            
            request.Method = mMethod;

            // A GET or HEAD request carries no body.
            if (mMethod != "GET" && mMethod != "HEAD")
            {
                // ContentLength must be set before the request stream is opened, and the stream
                // must be closed before GetResponse so that the whole body is sent.
                byte[] bytes = mCall.ToByteArray();
                request.ContentLength = bytes.Length;
                Stream stream = request.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
            
            // There is no catch here, so a WebException, including the one HttpWebRequest raises
            // for an error status, reaches the caller unconverted.
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Joins five ClientInfo fields with the first TokenSplitter entry, in the positional order
        /// that ClientInfoReader reads back. A null field appends nothing, so its slot is empty but
        /// later fields keep their positions.
        /// </summary>
        private string HeaderValue(ClientInfo ci)
        {
            string delim = WELTADORCloudHttpHeaderFields.TokenSplitter[0];
            var sb = new StringBuilder();
            sb.Append(ci.AppName);
            sb.Append(delim);
            sb.Append(ci.ApplicationId);
            sb.Append(delim);
            sb.Append(ci.OS);
            sb.Append(delim);
            sb.Append(ci.OSversion);
            sb.Append(delim);
            sb.Append(ci.AppVersion);
            return sb.ToString();
        }

        /// <summary>
        /// Same URI and header handling as ExecuteRequest(), but the body is the caller's array. A
        /// null body sends ContentLength 0. A non-null body with GET makes GetRequestStream throw
        /// ProtocolViolationException, which this catch does not convert.
        /// </summary>
        internal HttpWebResponse ExecuteRequest(byte[] body)
        {
            UriBuilder u = new UriBuilder(mBaseUrl + mResourcePath);
            String q = "";

            // save parameters in query part of URI
            foreach (KeyValuePair<String, String> p in mParameters)
            {
                q += p.Key + "=" + p.Value + "&";
            }

            q = q.TrimEnd('&');
            u.Query = q;

            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(u.Uri);

                if (!String.IsNullOrEmpty(mAuthorizationHeader))
                {
                    request.Headers.Add("X-WELTADORCloud-Authorization", mAuthorizationHeader);
                }

                if (ClientInfo != null)
                {
                    request.Headers.Add("X-WELTADORCloud-App", this.HeaderValue(ClientInfo));
                }

                if (String.IsNullOrEmpty(mMethod))
                {
                    throw new ArgumentException("The HttpMethod property has been left empty. Specify a method");
                }

                request.Method = mMethod;

                if (body != null)
                {
                    request.ContentLength = body.Length;
                    Stream stream = request.GetRequestStream();
                    stream.Write(body, 0, body.Length);
                    stream.Close();
                }
                else
                {
                    request.ContentLength = 0;
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException webException)
            {
                throw this.TransformException(webException);
            }
        }

        /// <summary>
        /// Sends the resource as UTF-8 JSON and parses the JSON reply as a list of the same type.
        /// No query parameters are added here. A null resource sends an empty body with
        /// ContentLength 0.
        /// </summary>
        internal List<T> ExecuteCloudRequestUnhandled<T>(T resource) where T : Resource
        {
            UriBuilder uriBuilder = new UriBuilder(this.mBaseUrl + this.mResourcePath);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
            // 90 seconds in milliseconds
            httpWebRequest.Timeout = 90000;
            if (!String.IsNullOrEmpty(mAuthorizationHeader))
                httpWebRequest.Headers.Add("X-WELTADORCloud-Authorization", mAuthorizationHeader);
            if (ClientInfo != null)
            {
                httpWebRequest.Headers.Add("X-WELTADORCloud-App", this.HeaderValue(ClientInfo));
                httpWebRequest.Headers.Add("X-WELTADORCloud-Locale", ClientInfo.Locale);
                httpWebRequest.Headers.Add("X-WELTADORCloud-AppProtocol", ClientInfo.ProtocolVersion);
            }
            // Enable gzip and deflate for any server response
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (string.IsNullOrEmpty(this.mMethod))
                throw new ArgumentException("The HttpMethod property has been left empty. Specify a method");
            httpWebRequest.Method = this.mMethod;
            byte[] buffer = resource != null ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resource)) : null;
            if (buffer != null)
            {
                httpWebRequest.ContentLength = buffer.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();
            }
            else
                httpWebRequest.ContentLength = 0L;
            // The whole reply is read into memory before parsing; a body of "[]" yields an empty
            // list, and a body of "null" yields null.
            StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
            List<T> resources = null;
            string json = streamReader.ReadToEnd();
            httpWebRequest.GetResponse().Close();
            if (json != null)
                resources = JsonConvert.DeserializeObject(json, typeof(List<T>)) as List<T>;
            return resources;
        }

        /// <summary>
        /// Builds the URI with the query parameters and returns the raw response stream unparsed;
        /// the caller owns that stream and must close it to release the connection.
        /// </summary>
        internal Stream ExecuteCloudBinaryRequestUnhandled<T>(T resource) where T : Resource
        {
            UriBuilder uriBuilder = new UriBuilder(this.mBaseUrl + this.mResourcePath);
            if (Parameters != null)
            {
                string query = "";
                foreach (KeyValuePair<String, String> p in Parameters)
                {
                    query += String.Format("{0}={1}&", p.Key, p.Value);
                }
                uriBuilder.Query = query.TrimEnd('&');
            }

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
            // 90 seconds in milliseconds
            httpWebRequest.Timeout = 90000;
            if (!String.IsNullOrEmpty(mAuthorizationHeader))
                httpWebRequest.Headers.Add("X-WELTADORCloud-Authorization", mAuthorizationHeader);
            if (ClientInfo != null)
            {
                httpWebRequest.Headers.Add("X-WELTADORCloud-App", this.HeaderValue(ClientInfo));
                httpWebRequest.Headers.Add("X-WELTADORCloud-Locale", ClientInfo.Locale);
            }
            // Enable gzip and deflate for any server response
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (String.IsNullOrEmpty(mMethod))
                throw new ArgumentException("The HttpMethod property has been left empty. Specify a method");
            httpWebRequest.Method = this.mMethod;

            return httpWebRequest.GetResponse().GetResponseStream();
        }


        /// <summary>
        /// Only WebException is converted; the ArgumentException for a missing method passes
        /// through unchanged.
        /// </summary>
        internal Stream ExecuteCloudBinaryRequest<T>(T resource) where T : Resource
        {
            try
            {
                return ExecuteCloudBinaryRequestUnhandled<T>(resource);
            }
            catch (WebException webException)
            {
                throw TransformException(webException);
            }
        }

        /// <summary>
        /// As with the binary wrapper, only WebException is converted, and any other exception
        /// propagates as thrown.
        /// </summary>
        internal List<T> ExecuteCloudRequest<T>(T resource) where T : Resource
        {
            try
            {
                return this.ExecuteCloudRequestUnhandled<T>(resource);
            }
            catch (WebException webException)
            {
                throw this.TransformException(webException);
            }
        }

        /// <summary>
        /// Conversion is delegated to WebOperationUtils, and the callers throw whatever it returns.
        /// </summary>
        private Exception TransformException(WebException e)
        {
            return WebOperationUtils.TransformException(e);
        }
    }
}
