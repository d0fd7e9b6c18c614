using System.IO;
using System.Net;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// Builds one call to the service from its URL, form fields, media and credentials.
    /// </summary>
    internal interface IPosterousRequestBuilder {
        void StartBuildWebRequest(string url);
        void BuildFormData(string name, string value);
        void BuildFormDataFromFile(string filePath);
        void BuildFormDataFromStream(Stream stream, string name);
        void BuildHttpAuthentication(string userName, string password);
        WebResponse GetResponse();
    }
}
