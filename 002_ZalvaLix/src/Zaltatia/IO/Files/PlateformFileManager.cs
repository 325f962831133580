/*
 * Reads, writes, appends, deletes and shares files in the platform's Personal special folder,
 * treating every caller-supplied name as relative to that folder. Each method builds the full path
 * itself, so calls share nothing but that fixed folder path.
 */
using System;
using System.IO;
using Xamarin.Essentials;

namespace Zaltatia.IO.Files
{
    public class PlateformFileManager : FileManager
    {
        /// <summary>
        /// Resolved once per instance; the file methods join it to the name with a '/' separator.
        /// </summary>
        string localpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public PlateformFileManager(bool privated = true)
        {
        }

        public override bool Exist(string filename)
        {
            return File.Exists(localpath + "/" + filename);
        }

        public override byte[] ReadAllBytes(string filename)
        {
            return File.ReadAllBytes(localpath + "/" + filename);
        }

        public override void WriteAllByte(string filename, byte[] input)
        {
            File.WriteAllBytes(localpath + "/" + filename, input);
        }

        public override void AppendAllBytes(string filename, byte[] input)
        {
            // FileMode.Append creates the file when it is absent and writes at its end; the using
            // block closes the stream after each call.
            using (var stream = new FileStream(localpath + "/" + filename, FileMode.Append))
            {
                stream.Write(input, 0, input.Length);
            }
        }

        public override void DeleFile(string filename)
        {
            File.Delete(localpath + "/" + filename);
        }

        public override void Share(string filename)
        {
            // Share returns at once; building and sending the share request happen later on the UI
            // thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() => {
                var file = Path.Combine(localpath, filename);
                var mimeType = "application/octet-stream"; // default MIME type
                var file2 = new ShareFile(file, mimeType);
                var request = new ShareFileRequest(Path.GetFileName(file), file2);
                Xamarin.Essentials.Share.RequestAsync(request);
            }));
        }
    }
}
