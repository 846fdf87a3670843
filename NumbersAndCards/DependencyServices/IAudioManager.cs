/*
 * Holds audio players under integer ids, each made from a stream with a loop flag, for lookup and
 * removal by id.
 */
using System.Collections.Generic;
using System.IO;

namespace NumbersAndCards.DependencyServices
{
    public interface IAudioManager
    {
        IAudioPlayer AddAudioPlayer(int id, Stream audioStream, bool looping);
        List<IAudioPlayer> GetAudioPlayers();
        IAudioPlayer GetAudioPlayer(int id);
        void RemoveAudioPlayer(int id);
        void Release();
    }
}
