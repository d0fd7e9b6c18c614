/*
 * A post's comment with its author, text and time, saved through IEntityWithClientState.
 */
using System;

namespace BriteLin.Posterous.API {
    public interface IPosterousComment : IEntityWithClientState {
        IAuthor Author { get; }
        string Body { get; }
        DateTime CreateDate { get; }
    }
}
