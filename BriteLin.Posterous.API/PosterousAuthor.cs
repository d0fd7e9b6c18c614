/*
 * A plain settable implementation of IAuthor; any of its values stays null until it is set.
 */
namespace BriteLin.Posterous.API {
    internal class PosterousAuthor : IAuthor {
        public string Name { get; set; }

        public string Email { get; set; }

        public string AuthorPictureUrl { get; set; }
    }
}
