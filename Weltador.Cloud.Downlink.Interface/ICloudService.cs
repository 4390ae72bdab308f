/*
 * Declares the WCF REST contract of the cloud service in three route families: resources/
 * exchanges Call-based JSON and returns strings, resource/ passes raw JSON streams, and
 * binaryresource/ streams binary content. Reads on the first two families use POST so that a body
 * can be sent, writes use PUT and deletes use DELETE. Binary reads use GET, and OPTIONS is
 * answered on the resource/ and binaryresource/ paths.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace Weltador.Cloud.Downlink.Interface
{
    [ServiceContractAttribute()]
    [DataContractFormat]
    public interface ICloudService
    {

       
        /// <summary>
        /// Paging values are bound by name from the query string to the int parameters, while the
        /// Call arrives in the JSON request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "resources/{resource}?pageSize={pageSize}&page={page}")]
        string GetResource(String resource, int pageSize, int page, Call call);
       
        [WebInvoke(Method = "PUT",
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "resources/{resource}")]
       [OperationContract]
        string PutResource(String resource, Call call);

        [OperationContract]
        [WebInvoke(Method = "DELETE",
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat=WebMessageFormat.Json,
        UriTemplate = "resources/{resource}")]
        string DeleteResource(String resource, Call call);



        //Json resource
        [OperationContract]
        [WebInvoke(Method = "POST",
            ResponseFormat = WebMessageFormat.Json,
            UriTemplate = "resource/{resource}?pageSize={pageSize}&page={page}")]
        Stream GetJsonResource(String resource, int pageSize, int page, Stream stream);


        /// <summary>
        /// WrappedRequest is set only on this operation; the other Stream operations take their
        /// bodies unwrapped.
        /// </summary>
        [WebInvoke(Method = "PUT",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "resource/{resource}")]
        [OperationContract]
        Stream PutJsonResource(String resource, Stream stream);

        [OperationContract]
        [WebInvoke(Method = "DELETE",
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "resource/{resource}")]
        Stream DeleteJsonResource(String resource, Stream stream);


        /// <summary>
        /// GET carries no body, so the resource name in the path is the only input.
        /// </summary>
        [WebInvoke(Method = "GET",  UriTemplate = "binaryresource/{resource}")]
        [OperationContract]
        Stream GetBinaryResource(String resource);
        
        [WebInvoke(Method = "PUT", UriTemplate = "binaryresource/{resource}")]
        [OperationContract]
        Stream PutBinaryResource(String resource, Stream stream);

        [WebInvoke(Method = "OPTIONS", UriTemplate = "binaryresource/{resource}")]
        [OperationContract]
        Stream GetBinaryOptions(String resource);

        [WebInvoke(Method = "OPTIONS", UriTemplate = "resource/{resource}")]
        [OperationContract]
        Stream GetOptions(String resource);
    }
}
