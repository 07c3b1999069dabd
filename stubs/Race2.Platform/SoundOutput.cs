// Stand-in for the phone's sound output: each sound handed to it is written as a WAV file in the data folder instead of played.
using System;
using System.IO;
using System.Text;

namespace Race2.Platform
{
    public class SoundOutput : IPlatformSoundPlayer
    {
        private readonly string folder;
        private int count;

        public SoundOutput(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The file of the last sound, or null before the first.
        /// </summary>
        public string LastFile { get; private set; }

        public void PlaySound(int samplingRate, byte[] pcmData)
        {
            count++;
            string file = Path.Combine(folder, "sound" + count + ".wav");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // RIFF header of 16-bit mono PCM.
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + pcmData.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(samplingRate);
                writer.Write(samplingRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(pcmData.Length);
                writer.Write(pcmData);
            }
            LastFile = file;
            Console.WriteLine("Sound: " + file);
        }
    }
}
