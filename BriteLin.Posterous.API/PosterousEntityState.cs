namespace BriteLin.Posterous.API {
    /// <summary>
    /// Where an entity stands against the service: not sent yet, as served, or changed since.
    /// </summary>
    public enum PosterousEntityState {
        New,
        Loaded,
        Updated
    }
}
