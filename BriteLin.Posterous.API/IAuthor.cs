/*
 * The author of a post or comment: name, email and picture URL, all read-only.
 */
namespace BriteLin.Posterous.API {
    public interface IAuthor {
        string Name { get; }
        string Email { get; }
        string AuthorPictureUrl { get; }
    }
}
