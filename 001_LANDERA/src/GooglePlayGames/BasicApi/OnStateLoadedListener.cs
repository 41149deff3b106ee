namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Callback for events that load and save a state for the user.
    /// </summary>
    public interface OnStateLoadedListener
    {
        /// <summary>
        /// Called when the state is loaded.
        /// </summary>
        /// <param name="success">If <c>true</c> loading was successful; else <c>false</c>.</param>
        /// <param name="slot">Slot in which the loading occured.</param>
        /// <param name="data">Data that was loaded, or <c>null</c> if loading was unsuccessful.</param>
        void OnStateLoaded(bool success, int slot, byte[] data);

        /// <summary>
        /// Called when a conflict occurs during a save.
        /// </summary>
        /// <param name="slot">Slot in which the loading occured.</param>
        /// <param name="localData">Local data that was attempted to been saved.</param>
        /// <param name="serverData">Data that is already on the server.</param>
        byte[] OnStateConflict(int slot, byte[] localData, byte[] serverData);

        /// <summary>
        /// Called when the state is saved.
        /// </summary>
        /// <param name="success">If <c>true</c> saving was successful; else <c>false</c>.</param>
        /// <param name="slot">Slot that was saved to.</param>
        void OnStateSaved(bool success, int slot);
    }
}
