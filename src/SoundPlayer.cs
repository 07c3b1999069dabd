using System;
using Xamarin.Forms;

namespace Race2
{
    public static class SoundPlayer
    {
        private const int SamplingRate = 44100;

        /// <summary>
        /// Plays a sine tone of the given frequency (Hz) and duration (ms) as 16-bit mono PCM,
        /// little-endian, through the platform's sound player.
        /// </summary>
        public static void PlaySound(double frequency, int duration)
        {
            int samples = SamplingRate * duration / 1000;
            byte[] pcmData = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                short sample = (short)(Math.Sin(2 * Math.PI * frequency * i / SamplingRate) * short.MaxValue);
                pcmData[2 * i] = (byte)sample;
                pcmData[2 * i + 1] = (byte)(sample >> 8);
            }
            DependencyService.Get<IPlatformSoundPlayer>().PlaySound(SamplingRate, pcmData);
        }
    }
}
