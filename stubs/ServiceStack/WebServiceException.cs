// Stands in for ServiceStack's error types: the error a service answers with and the client's exception for it.
using System;

namespace ServiceStack
{
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }

    /// <summary>An error status from the service; ErrorCode and Message come from the body's ResponseStatus.</summary>
    public class WebServiceException : Exception
    {
        public WebServiceException(int statusCode, string statusDescription, string responseBody, ResponseStatus status)
            : base(status?.Message ?? statusDescription)
        {
            StatusCode = statusCode;
            StatusDescription = statusDescription;
            ResponseBody = responseBody;
            ResponseStatus = status;
        }

        public int StatusCode { get; }
        public string StatusDescription { get; }
        public string ResponseBody { get; }
        public ResponseStatus ResponseStatus { get; }
        public string ErrorCode => ResponseStatus?.ErrorCode ?? StatusDescription;
        public string ErrorMessage => ResponseStatus?.Message;
    }
}
