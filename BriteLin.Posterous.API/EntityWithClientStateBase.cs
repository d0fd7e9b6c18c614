/*
 * Tracks whether an entity is new, changed or in step with the server, and hands saving to the
 * derived class according to that state. SaveChanges looks up the save step for the current State
 * in a table built by the constructor: New runs SaveNew, Updated runs SaveUpdated, and any other
 * state does nothing. After a save the state becomes Loaded and SaveChangesCompleted is raised
 * through the synchronization context stored for the current thread. SaveChangesAsync runs
 * SaveChanges on a worker thread through AsyncHelper, and a failure raises the same event with
 * false and the exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BriteLin.Posterous.API
{
    /// <summary>
    /// Entity that has a certain <see cref="State"/> regarding the Posterous Server.
    /// </summary>
    internal abstract class EntityWithClientStateBase<TDerived>:ObjectWithId<TDerived>, IEntityWithClientState
        where TDerived:class
    {

        /// <summary>
        /// Holds only the states that need saving; a state with no entry means there is nothing to
        /// send to the server.
        /// </summary>
        private Dictionary<PosterousEntityState, Action> m_saveActions;

        protected EntityWithClientStateBase(int? id, PosterousEntityState origState)
            : base(id)
        {
            State = origState;
            m_saveActions = new Dictionary<PosterousEntityState, Action>
                                {
                                    {PosterousEntityState.New,SaveNew},
                                    {PosterousEntityState.Updated,SaveUpdated}
                                }
                ;
        }

        protected EntityWithClientStateBase(PosterousEntityState origState):this(null, origState)
        {
        }

        protected abstract void SaveUpdated();

        protected abstract void SaveNew();

        #region IGenericPosterousEntity

        public bool SuppressChanges
        {
            get; set;
        }

        public PosterousEntityState State
        {
            get; private set;
        }

        public virtual void SaveChanges()
        {
            Action saveAction;
            // For a state with no entry, such as Loaded, this returns early with no save and no
            // completion event.
            if (!m_saveActions.TryGetValue(State, out saveAction))
            {
                return;
            }
            saveAction();
            // Runs only after saveAction returns; if it throws, State stays New or Updated, so a
            // later call tries the same save again.
            State = PosterousEntityState.Loaded;
            OnSaveChangesCompleted(new EventArgsValue<bool>(@value: true));
        }


        public virtual void SaveChangesAsync()
        {
            Action<Exception> handler = (e) =>
                                            {
                                                new PosterousException(GlobalConstants.ASYNC_EXCEPTION_TEXT,e);
                                                OnSaveChangesCompleted(new EventArgsValue<bool>(@value: false, exception: e));
                                            };
            AsyncHelper.RunDelegateAsync(new Action(SaveChanges), handler, null);
        }

        private event EventHandler<EventArgsValue<bool>> saveChangesCompleted;

        public event EventHandler<EventArgsValue<bool>> SaveChangesCompleted
        {
            add { saveChangesCompleted += value; }
            remove { saveChangesCompleted -= value; }
        }
        #endregion

        protected virtual void OnSaveChangesCompleted(EventArgsValue<bool> e)
        {
            var handler = saveChangesCompleted;
            if (handler != null)
            {
                // Posts to the context that ThreadExtensions stored for the running thread, or to
                // its default context, which queues the call on the thread pool.
                ThreadExtensions.GetCurrentSynchronizationContext(Thread.CurrentThread)
                    .Post(delegate { handler(this, e); }, null);
            }
        }

        protected internal virtual void SetDirty()
        {
            if (SuppressChanges)
            {
                return;
            }
            // Only Loaded moves to Updated; a New entity stays New so that it is still created
            // with SaveNew rather than updated.
            if(State==PosterousEntityState.Loaded)
            {
                State=PosterousEntityState.Updated;
            }
        }

        protected virtual void SetLoaded()
        {
            // Debug builds flag an attempt to mark a never-saved entity as loaded; release builds
            // set Loaded regardless.
            System.Diagnostics.Debug.Assert(State != PosterousEntityState.New);
            State = PosterousEntityState.Loaded;
        }
    }
}
