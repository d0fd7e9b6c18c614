/*
 * The account that PosterousApplication builds at sign-in. Unlike the interface, it keeps the
 * password and lets every property be set.
 */
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    internal class PosterousAccount : IPosterousAccount {
        public string Name { get; set; }

        public string Password { get; set; }

        public IEnumerable<IPosterousSite> Sites { get; set; }

        public PosterousApplication Application { get; set; }
    }
}
