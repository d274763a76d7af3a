namespace TelraLia.Services
{
    /// <summary>
    /// The phone's speaker, given by the platform through DependencyService.
    /// </summary>
    public interface IAudio
    {
        void PlayAudio();
    }
}
