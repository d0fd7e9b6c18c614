using System.Collections.Generic;
using System.IO;

namespace BriteLin.Posterous.API {
    public interface IPosterousMedium {
        MediumType Type { get; }
        string Url { get; }
        int FileSize { get; }
        IDictionary<string, object> ExtendedInfo { get; }

        /// <summary>
        /// The medium's bytes, downloaded from its Url at each read.
        /// </summary>
        Stream Content { get; }
    }
}
