/*
 * Contract for one cable's profile source: a CableID plus commands for parameters, encoder, pulse
 * output and sync modes. Queued profiles come from a Begin call that takes a maximum count and an
 * End call that returns the list.
 */
using System.Collections.Generic;

namespace CyreTo.JCamNet
{
    public interface IProfileProvider
    {
        // this is public because we do not read scanner commands from client
        short CableID { get; }

        void StartPulseMaster(int pulseInterval, int pulseCount);
        void SetParameters(string contents, bool saveToDisk);
        void SetEncoder(int encoder);
        void EnterPulseSyncMode();
        void EnterEncoderSyncMode();
        void BeginGetQueuedProfiles(int maxProfiles);
        List<Profile> EndGetQueuedProfiles();
        void ExitSyncMode();
    }
}
