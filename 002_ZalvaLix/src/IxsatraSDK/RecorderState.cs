/*
 * Holds the recording and pause flags; setting either one raises a "RecorderState" refresh.
 * PrepareFile must run before recording, because Record does nothing until a file is named. Record
 * then appends each received block and adds its length to the size.
 */
using System;
using System.Text;
using Zaltatia.IO.Files;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The terminal's pause and the recording of every received byte to a file.
        /// </summary>
        public class RecorderState
        {
            bool recording, paused;
            string file;

            public bool Recording
            {
                get { return recording; }
                set
                {
                    // The start time is taken only when recording goes from off to on, so setting
                    // it true again keeps the first start.
                    if (value && !recording)
                        StartRecording = DateTime.Now;
                    recording = value;
                    Singleton.RaiseRefresh("RecorderState");
                }
            }

            public bool Paused
            {
                get { return paused; }
                set
                {
                    // Record does not check this flag; it is only stored and signalled.
                    paused = value;
                    Singleton.RaiseRefresh("RecorderState");
                }
            }

            public long SizeOfRecordingInBytes { get; private set; }
            public DateTime StartRecording { get; private set; }

            /// <summary>
            /// Creates the empty recording file, with its mask angle, antenna height and comments
            /// in a .txt file beside it.
            /// </summary>
            public void PrepareFile(string filename, string mask, string antennaheight, string comments)
            {
                var files = new PlateformFileManager(true);
                // Writing an empty array empties any existing file of the same name.
                files.WriteAllByte(filename, new byte[0]);
                files.WriteAllByte(filename + ".txt", Encoding.UTF8.GetBytes("Mask angle: " + mask + "\r\nAntenna height: " + antennaheight + "\r\nComments: " + comments + "\r\n"));
                file = filename;
                // The size counts only bytes appended after this call.
                SizeOfRecordingInBytes = 0;
            }

            internal void Record(byte[] datas)
            {
                if (!recording || file == null)
                    return;
                // Each block goes to the file as soon as it arrives.
                new PlateformFileManager(true).AppendAllBytes(file, datas);
                SizeOfRecordingInBytes += datas.Length;
            }
        }
    }
}
