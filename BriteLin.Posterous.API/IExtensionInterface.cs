namespace BriteLin.Posterous.API {
    /// <summary>
    /// Hands out further interfaces that an object implements, or null.
    /// </summary>
    public interface IExtensionInterface {
        T GetInterface<T>() where T : class;
    }
}
