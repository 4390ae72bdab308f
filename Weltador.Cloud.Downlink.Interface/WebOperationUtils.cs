using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using System.ServiceModel.Web;
using Weltador.Cloud.ObjectModel.Exceptions;
using System.IO;

namespace Weltador.Cloud.Downlink.Interface
{
    /// <summary>
    /// Maps exceptions to X-WELTADORCloud error headers and status codes on the server, and maps
    /// those headers back to exceptions on the client. Both sides must agree on the header names,
    /// the status codes and the "ID:message" format.
    /// </summary>
    public static class WebOperationUtils
    {
        /// <summary>
        /// Splits at the first colon, so messages may contain colons: "AccessTokenExpired:Token
        /// expired: retry" gives ID "AccessTokenExpired" and message "Token expired: retry".
        /// </summary>
        private class HeaderErrorMessage
        {
            public string ErrorID { get; set; }
            public string Message { get; set; }

            /// <summary>
            /// Constructor to parse a HTTP Header value to an object with base properties
            /// </summary>
            /// <param name="headerValue">The value of the header</param>
            public HeaderErrorMessage(string headerValue)
            {
                int i = (headerValue ?? "").IndexOf(':');
                // A value without a colon, or starting with one (i == 0), becomes both ID and
                // message. A null value leaves both null, which Enum.TryParse rejects, so callers
                // fall back to Other.
                if (i > 0)
                {
                    this.ErrorID = headerValue.Substring(0, i);
                    this.Message = headerValue.Substring(i + 1);
                }
                else
                {
                    this.ErrorID = headerValue;
                    this.Message = headerValue;
                }
            }
        }

        /// <summary>
        /// Build a string to set as an error header from a given ID and message
        /// </summary>
        /// <param name="errorID">The ID of the error</param>
        /// <param name="message">The message related to the error</param>
        private static string FormatErrorHeader(string errorID, string message)
        {
            // Should be no need for replace but protecting headers against illegal characters. ("Authorization" header contains \r\n for example)
            return String.Format("{0}:{1}", errorID, message.Replace("\n", " ").Replace("\r", " "));
        }

        /// <summary>
        /// Convert a CloudAppException to an error header
        /// </summary>
        /// <param name="e">The exception</param>
        private static string AddCloudAppErrorHeader(CloudAppException e)
        {
            // WebOperationContext.Current is only set inside a WCF web operation, so these helpers
            // must run on the request thread. TransformException expects the AppError header on a
            // 404.
            var header = FormatErrorHeader(e.ErrorID.ToString(), e.Message);
            WebOperationContext.Current.OutgoingResponse.Headers[WELTADORCloudHttpHeaderFields.AppErrorHeader] = header;
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
            Trace.TraceError(header);
            return header;
        }

        /// <summary>
        /// Convert a CloudInternalServerApplication to an error header
        /// </summary>
        /// <param name="e">The exception</param>
        private static string AddCloudInternalServerErrorHeader(CloudInternalServerException e)
        {
            var header = FormatErrorHeader(e.ErrorID.ToString(), e.Message);
            // This header and CloudResourceErrorHeader share status 500; TransformException tells
            // them apart by which header is present.
            WebOperationContext.Current.OutgoingResponse.Headers[WELTADORCloudHttpHeaderFields.CloudErrorHeader] = header;
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
            Trace.TraceError(header);
            return header;
        }

        /// <summary>
        /// Convert a CloudAuthorizationException to an error header
        /// </summary>
        /// <param name="e">The exception</param>
        private static string AddCloudAuthorizationErrorHeader(CloudAuthorizationException e)
        {
            var header = FormatErrorHeader(e.ErrorID.ToString(), e.Message);
            WebOperationContext.Current.OutgoingResponse.Headers[WELTADORCloudHttpHeaderFields.CloudAuthorizationErrorHeader] = header;
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;

            // An expired access token is traced at information level; every other authorization
            // error is traced as an error.
            if (e.ErrorID == CloudAuthorizationException.ErrorType.AccessTokenExpired)
            {
                System.Diagnostics.Trace.TraceInformation(header);
            }
            else
            {
                Trace.TraceError(header);
            }
            return header;
        }

        /// <summary>
        /// Convert a CloudResourceException to an error header
        /// </summary>
        /// <param name="e">The exception</param>
        private static string AddCloudResourceErrorHeader(CloudResourceException e)
        {
            var header = FormatErrorHeader(e.ErrorID.ToString(), e.Message);
            WebOperationContext.Current.OutgoingResponse.Headers[WELTADORCloudHttpHeaderFields.CloudResourceErrorHeader] = header;
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
            Trace.TraceError(header);
            return header;
        }

        /// <summary>
        /// Add a message id header
        /// </summary>
        /// <param name="messageId">The Message Id</param>
        private static void AddCloudResourceMessageIdHeader(String messageId)
        {
            WebOperationContext.Current.OutgoingResponse.Headers[WELTADORCloudHttpHeaderFields.CloudResourceMessageIdHeader] = messageId;
        }
        /// <summary>
        /// Constructs a error message based on the given exception
        /// </summary>
        /// <param name="e"> error message string</param>
        private static string FormatExceptionMessage(Exception e)
        {
            // Only the first level of InnerException is included; deeper causes are dropped.
            var sb = new StringBuilder(e.Message + Environment.NewLine);
            if (e.InnerException != null)
            {
                sb.Append(String.Format("InnerException: {0}.", e.InnerException.Message));
                sb.Append(Environment.NewLine);
            }
            sb.Append(String.Format("Stack Trace: {0}.", e.StackTrace));
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Create a suitable HTTP Header from a give Exception. 
        /// </summary>
        /// <param name="e">The exception</param>
        public static string ReturnError(Exception e)
        {
            // Cover special handling of expected "system exceptions", such as Authorization Error or Application Exception. 
            if (e is CloudAuthorizationException)
            {
                return AddCloudAuthorizationErrorHeader(e as CloudAuthorizationException);
            }
            else if (e is CloudAppException)
            {
                return AddCloudAppErrorHeader(e as CloudAppException);
            }
            else if (e is CloudResourceException)
            {
                return AddCloudResourceErrorHeader(e as CloudResourceException);
            }
            else
            {
                // Matched by simple type name only, without namespace or inheritance. A subclass
                // of these types takes the last branch, and a same-named type from any namespace
                // matches.
                if (e.GetType().Name == "PropagatedApplicationException")
                {
                    var ex = new CloudResourceException(CloudResourceException.ErrorType.Application, e.Message, e);
                    // The message ID header is set before the error header; both go on the same
                    // response.
                    ExtractAndAddMessageIdHeader(e);
                    return AddCloudResourceErrorHeader(ex);
                }
                else if (e.GetType().Name == "PropagatedSystemException")
                {
                    var ex = new CloudResourceException(CloudResourceException.ErrorType.System, e.Message, e);
                    ExtractAndAddMessageIdHeader(e);
                    return AddCloudResourceErrorHeader(ex);
                }
                else if (e.GetType().Name == "PropagatedSecurityException")
                {
                    ExtractAndAddMessageIdHeader(e);
                    // A propagated security exception always becomes
                    // AccessDeniedSecurityApplicationRequestCancelled with 401, whatever its
                    // message.
                    return AddCloudAuthorizationErrorHeader(new CloudAuthorizationException(CloudAuthorizationException.ErrorType.AccessDeniedSecurityApplicationRequestCancelled, e.Message));
                }
                else
                {
                    // The details stay in the server's trace; the caller gets the message only.
                    Trace.TraceError(FormatExceptionMessage(e));
                    // Anything not matched above is answered as 500 with the CloudErrorHeader.
                    return AddCloudInternalServerErrorHeader(new CloudInternalServerException(e.Message));
                }
            }
        }

        /// <summary>
        /// Extract an WELTADOR Cloud request message Id from an Exception Source string and add it to the web operation context.
        ///
        /// The message Id is stored in a PropagatedApplicationException or PropagatedSystemException Source string in the server, and
        /// converted to a standard X-WELTADORCloud-MessageId header, followed by one of the standard X-WELTADORCloud -Error headers.
        ///
        /// This is the server side, where they are converted to headers.
        ///
        /// </summary>
        /// <param name="e">exception containing the message id</param>
        private static void ExtractAndAddMessageIdHeader(Exception e)
        {
            var source = e.Source;
            // The ID is the text after the last "_MsgId_"; 7 is that marker's length, so
            // "Job_MsgId_4711" gives "4711". Text that int.TryParse rejects adds no header.
            // Accepted text is sent as it stands, not reformatted.
            if (source.Contains("_MsgId_"))
            {
                source = source.Substring(source.LastIndexOf("_MsgId_") + 7);
                int value;
                if (int.TryParse(source, out value))
                {
                    AddCloudResourceMessageIdHeader(source);
                }
            }
        }

        /// <summary>
        /// Create a suitable HTTP Header and return a stream containing the same data. 
        /// For REST POST methods reponse may not be returned when setting a header so having
        /// error data in the returned stream as well.
        /// </summary>
        /// <param name="e">The exception</param>
        /// <returns>Stream of error with MemoryStream</returns>
        public static Stream ReturnErrorStream(Exception e)
        {
            // The body repeats the header value, UTF-8 encoded. Status and header are already set
            // when the stream is returned.
            return new MemoryStream(Encoding.UTF8.GetBytes(WebOperationUtils.ReturnError(e)));
        }

        /// <summary>
        /// A net WebException to Exception Tranformer
        /// </summary>
        /// <param name="e">net WebException</param>
        /// <returns>a Cloud exception inclusive of Cloud headers containing exception information</returns>
        public static System.Exception TransformException(System.Net.WebException e)
        {
            // Return special handling exception of WebException returned by the CallRequest send
            System.Diagnostics.Trace.TraceError(e.Message);

            // With no response (for example when no connection was made), or a response that is
            // not HTTP, the WebException is returned unchanged.
            if (e.Response != null)
            {
                var httpWebResponse = e.Response as HttpWebResponse;
                if (httpWebResponse == null) return e;
                switch (httpWebResponse.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        string errorMessage = httpWebResponse.Headers[WELTADORCloudHttpHeaderFields.CloudAuthorizationErrorHeader];
                        HeaderErrorMessage ca = new HeaderErrorMessage(errorMessage);
                        CloudAuthorizationException.ErrorType type;
                        // This overload of Enum.TryParse is case-sensitive and also accepts
                        // numeric text, so "7" parses even if no member has that value.
                        if (Enum.TryParse<CloudAuthorizationException.ErrorType>(ca.ErrorID, out type))
                        {
                            return new CloudAuthorizationException(type, ca.Message, e);
                        }
                        else
                        {
                            return new CloudAuthorizationException(CloudAuthorizationException.ErrorType.Other, ca.Message);
                        }
                    case HttpStatusCode.NotFound:
                        errorMessage = httpWebResponse.Headers[WELTADORCloudHttpHeaderFields.AppErrorHeader];
                        HeaderErrorMessage ae = new HeaderErrorMessage(errorMessage);
                        CloudAppException.ErrorType appErrorType;
                        if (Enum.TryParse<CloudAppException.ErrorType>(ae.ErrorID, out appErrorType))
                        {
                            return new CloudAppException(appErrorType, ae.Message);
                        }
                        else
                        {
                            return new CloudAppException(CloudAppException.ErrorType.Other, ae.Message);
                        }
                    // The CloudErrorHeader is checked before the CloudResourceErrorHeader, and a
                    // 500 with neither returns the original WebException. An internal server error
                    // keeps only its message, because its exception has a single ID.
                    case HttpStatusCode.InternalServerError:
                        errorMessage = httpWebResponse.Headers[WELTADORCloudHttpHeaderFields.CloudErrorHeader];
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            HeaderErrorMessage ci = new HeaderErrorMessage(errorMessage);
                            return new CloudInternalServerException(ci.Message, e);
                        }
                        else
                        {
                            errorMessage = httpWebResponse.Headers[WELTADORCloudHttpHeaderFields.CloudResourceErrorHeader];
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                HeaderErrorMessage cr = new HeaderErrorMessage(errorMessage);
                                CloudResourceException.ErrorType resourceType;
                                if (Enum.TryParse<CloudResourceException.ErrorType>(cr.ErrorID, out resourceType))
                                {
                                    return new CloudResourceException(resourceType, cr.Message);
                                }
                                else
                                {
                                    return new CloudResourceException(CloudResourceException.ErrorType.Other, cr.Message);
                                }
                            }
                            else
                            {
                                return e;
                            }
                        }
                    // Any other status code passes through as the original WebException.
                    default:
                        return e;
                }
            }
            return e;
        }
    }
}
