using System.IO;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Reads the results out of a reply that the service marked ok.
    /// </summary>
    public interface IResultResponseParser<T> {
        T GetResults(Stream stream);
    }
}
