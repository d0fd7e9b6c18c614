using System;

namespace BriteLin.Posterous.API {
    /// <summary>
    /// An entity identified by the service's id, whose local changes are sent by SaveChanges.
    /// </summary>
    public interface IEntityWithClientState : IExtensionInterface {
        int Id { get; }

        PosterousEntityState State { get; }

        void SaveChanges();

        void SaveChangesAsync();

        event EventHandler<EventArgsValue<bool>> SaveChangesCompleted;
    }
}
