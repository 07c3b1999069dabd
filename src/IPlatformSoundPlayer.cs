/*
 * Declares one method taking a sampling rate and a PCM byte buffer, returning nothing.
 */
namespace Race2
{
    public interface IPlatformSoundPlayer
    {
        void PlaySound(int samplingRate, byte[] pcmData);
    }
}
