namespace BriteLin.Posterous.API {
    public interface IBitLyService {
        /// <summary>
        /// Reads the one post whose short link ends in the given code.
        /// </summary>
        ISinglePostInfo GetSinglePost(string suffix);
    }
}
