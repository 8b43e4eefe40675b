/*
 * Exception that ApiClientBase throws for non-success responses, carrying the status code.
 */
using System;
using System.Net;

namespace RensaNor.App.Exceptions
{
    public class HttpResponseException : Exception
    {
        public HttpResponseException(HttpStatusCode statusCode) => StatusCode = statusCode;

        public HttpStatusCode StatusCode { get; set; }
    }
}
