/*
 * A signed-in account's name, its sites and the application that signed it in.
 */
using System.Collections.Generic;

namespace BriteLin.Posterous.API {
    public interface IPosterousAccount {
        string Name { get; }
        IEnumerable<IPosterousSite> Sites { get; }
        PosterousApplication Application { get; }
    }
}
