/*
 * Maps each of three web interfaces to a constructor call, so callers ask Instance.Create<T>() and
 * get a new object every time.
 */
using System;
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Hands out the library's web objects by the interface they are asked for.
    /// </summary>
    internal class SimpleWebFactory {
        private static readonly SimpleWebFactory s_instance = new SimpleWebFactory();
        private readonly Dictionary<Type, Func<object>> m_creators;

        private SimpleWebFactory() {
            m_creators = new Dictionary<Type, Func<object>>() {
                {typeof(IPosterousRequestBuilder), () => new PosterousRequestBuilder()},
                {typeof(IWebClient), () => new WebClientEx()},
                {typeof(ISimpleDownloader), () => new SimpleDownloader()}
            };
        }

        public static SimpleWebFactory Instance {
            get { return s_instance; }
        }

        public T Create<T>() where T : class {
            // Asking for any type other than the three listed throws KeyNotFoundException from the
            // dictionary lookup. Nothing is cached, so two calls give two separate objects.
            return (T) m_creators[typeof(T)]();
        }
    }
}
