namespace Connecter
{
    /// <summary>
    /// Something that can be stopped
    /// </summary>
    public interface IStoppable
    {
        /// <summary>
        /// Stops the work this object is doing.
        /// </summary>
        void Stop();
    }
}
