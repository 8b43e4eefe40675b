/*
 * Records request settings as a list of actions and replays them in order onto an
 * HttpRequestMessage when BuildRequest or CreateRequest runs. The method, URI, header and content
 * calls all go through Configure and return the same builder for chaining. Each conditional call
 * adds one action that picks a branch and replays it on a fresh nested builder. Because the
 * actions run in order, a later method, URI or content setting replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace RensaNor.App.Utils
{
    public class HttpRequestMessageBuilder
    {
        /// <summary>
        /// A single shared instance for PATCH, built from the method name.
        /// </summary>
        private static readonly HttpMethod HttpPatch = new HttpMethod("PATCH");

        private readonly List<Action<HttpRequestMessage>> _configs = new List<Action<HttpRequestMessage>>();

        public HttpRequestMessageBuilder AddHeader(string name, string value)
        {
            // Headers.Add runs at build time, so a content header such as Content-Type throws
            // then, not when this is called.
            return Configure(request => request.Headers.Add(name, value));
        }

        public HttpRequestMessageBuilder AddHeader(string name, IEnumerable<string> values)
        {
            return Configure(request => request.Headers.Add(name, values));
        }

        public HttpRequestMessageBuilder Configure(Action<HttpRequestMessage> action)
        {
            _configs.Add(action);

            return this;
        }

        public HttpRequestMessageBuilder Delete()
        {
            return Method(HttpMethod.Delete);
        }

        public HttpRequestMessageBuilder Get()
        {
            return Method(HttpMethod.Get);
        }

        public HttpRequestMessageBuilder Patch()
        {
            return Method(HttpPatch);
        }

        public HttpRequestMessageBuilder Post()
        {
            return Method(HttpMethod.Post);
        }

        public HttpRequestMessageBuilder Put()
        {
            return Method(HttpMethod.Put);
        }

        public HttpRequestMessageBuilder Method(HttpMethod httpMethod)
        {
            return Configure(request => request.Method = httpMethod);
        }

        public HttpRequestMessageBuilder Uri(string uri)
        {
            // RelativeOrAbsolute accepts a relative path, which then depends on the client's
            // BaseAddress.
            return Uri(new Uri(uri, UriKind.RelativeOrAbsolute));
        }

        public HttpRequestMessageBuilder Uri(Uri uri)
        {
            return Configure(request => request.RequestUri = uri);
        }

        public HttpRequestMessageBuilder Uri(Action<UriBuilder> action)
        {
            // Unlike the other steps, this action runs at once, so the URI is fixed now and not at
            // build time.
            var uriBuilder = new UriBuilder();
            action(uriBuilder);
            return Uri(uriBuilder.ToString());
        }

        public HttpRequestMessageBuilder JsonContent<T>(T content)
        {
            // The object is captured as it is, and the JSON formatter serializes it only when the
            // content is read.
            return Content(new ObjectContent<T>(content, new JsonMediaTypeFormatter()));
        }

        public HttpRequestMessageBuilder Content(HttpContent content)
        {
            return Configure(request => request.Content = content);
        }

        public HttpRequestMessageBuilder If(bool condition, Action<HttpRequestMessageBuilder> action)
        {
            return If(() => condition, action);
        }

        public HttpRequestMessageBuilder If(Func<bool> predicate, Action<HttpRequestMessageBuilder> action)
        {
            // This overload calls predicate right away, not at build time, unlike IfElse with a
            // Func.
            return IfElse(predicate(), action, _ =>
            {
                // do nothing
            });
        }

        public HttpRequestMessageBuilder IfElse(
            bool condition,
            Action<HttpRequestMessageBuilder> @if,
            Action<HttpRequestMessageBuilder> @else)
        {
            return IfElse(() => condition, @if, @else);
        }

        public HttpRequestMessageBuilder IfElse(
            Func<bool> predicate,
            Action<HttpRequestMessageBuilder> @if,
            Action<HttpRequestMessageBuilder> @else)
        {
            // The predicate is evaluated only when BuildRequest runs, so it can see state that
            // changes later. The chosen branch records its steps on a builder of its own, which
            // then acts on the request.
            return Configure(request =>
            {
                // A new nested builder for each build keeps branch steps from piling up when one
                // builder fills several requests.
                var branch = new HttpRequestMessageBuilder();
                (predicate() ? @if : @else)(branch);
                branch.BuildRequest(request);
            });
        }

        public HttpRequestMessage BuildRequest(HttpRequestMessage request)
        {
            // Each call replays all recorded steps, so one builder can fill several requests.
            _configs.ForEach(config => config(request));
            return request;
        }

        public HttpRequestMessage CreateRequest()
        {
            return BuildRequest(new HttpRequestMessage());
        }
    }
}
