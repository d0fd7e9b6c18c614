namespace BriteLin.Posterous.API {
    /// <summary>
    /// The medium types the service sends; any other is Unknown.
    /// </summary>
    public enum MediumType {
        Unknown,
        Image,
        Audio,
        Video
    }
}
