/*
 * Tracks whether an entity is new, changed or loaded, and saves it according to that state. New
 * runs SaveNew, Updated runs SaveUpdated, and any other state makes SaveChanges return without
 * saving or raising an event. SetDirty moves Loaded to Updated unless SuppressChanges is set, and
 * a successful save moves the entity to Loaded. SaveChangesAsync runs SaveChanges on a pool thread
 * through AsyncHelper, and the completion event is posted to the context that AsyncHelper
 * registers.
 */
using System.Collections.Generic;
using System.Threading;
using System;

namespace BriteLin.Posterous.API {
    internal abstract class EntityWithClientStateBase<TDerived> : ObjectWithId<TDerived>, IEntityWithClientState
        where TDerived : class {
        private Dictionary<PosterousEntityState, Action> m_saveActions;
        
        protected EntityWithClientStateBase(int? id, PosterousEntityState origState)
            : base(id) {
                State = origState;
                m_saveActions = new Dictionary<PosterousEntityState, Action>() {
                    {PosterousEntityState.New, SaveNew},
                    {PosterousEntityState.Updated, SaveUpdated}
                };
        }

        protected EntityWithClientStateBase(PosterousEntityState origState)
            : this(null, origState) {
        }

        public bool SuppressChanges { get; set; }

        public PosterousEntityState State { get; private set; }

        protected abstract void SaveUpdated();

        protected abstract void SaveNew();

        public virtual void SaveChanges() {
            Action saveMethod = null;
            if(!m_saveActions.TryGetValue(State, out saveMethod)) {
                return;
            }
            saveMethod();
            // Reached only when the save method returns; if it throws, State is left unchanged, so
            // a later SaveChanges tries again.
            State = PosterousEntityState.Loaded;
            OnSaveChangesCompleted(new EventArgsValue<bool>(true, null));
        }

        public virtual void SaveChangesAsync() {
            Action<Exception> excHandler = (Exception exc) => { 
                new PosterousException(GlobalConstants.ASYNC_EXCEPTION_TEXT, exc);
                OnSaveChangesCompleted(new EventArgsValue<bool>(false, exc));
            };
            // Failures reach subscribers as a completion event with false and the caught
            // exception; SaveChanges itself reports success.
            AsyncHelper.RunDelegateAsync((Action)SaveChanges, excHandler, null);
        }

        public event EventHandler<EventArgsValue<bool>> SaveChangesCompleted;

        protected virtual void OnSaveChangesCompleted(EventArgsValue<bool> e) {
            var handler = SaveChangesCompleted;
            if(handler != null) {
                ThreadExtensions.GetCurrentSynchronizationContext(Thread.CurrentThread).
                    Post((o) => { handler(this, e); }, null);
            }
        }


        protected internal virtual void SetDirty() {
            if(SuppressChanges) {
                return;
            }
            // A New entity stays New when edited, so it is still created rather than updated.
            if(State == PosterousEntityState.Loaded) {
                State = PosterousEntityState.Updated;
            }

        }

        protected virtual void SetLoaded() {
            State = PosterousEntityState.Loaded;
        }
    }
}
