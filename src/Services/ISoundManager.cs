namespace ProcessDocumentor.Metro.Services
{
    /// <summary>
    /// Plays the capture sound when the user's settings allow it.
    /// </summary>
    public interface ISoundManager
    {
        void Play();
    }
}
