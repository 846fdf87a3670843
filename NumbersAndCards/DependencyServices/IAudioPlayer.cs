/*
 * One playable sound under its id, with a volume and play, pause, stop and release controls.
 */
namespace NumbersAndCards.DependencyServices
{
    public interface IAudioPlayer
    {
        int Id { get; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        float Volume { get; set; }

        void Play();
        void Pause();
        void Stop();
        void Release();
    }
}
