/*
 * Turns a web reply into a T with a parser function that reads a stream.
 */
using System;
using System.IO;
using System.Net;

namespace BriteLin.Posterous.API {
    internal interface IResponseBuilder {
        T ParseResponse<T>(WebResponse response, Func<Stream, T> parser);
    }
}
