namespace Zaltatia.IO.Files
{
    /// <summary>
    /// The app's private files, by plain file name; each platform says where they live.
    /// </summary>
    public abstract class FileManager
    {
        public abstract bool Exist(string filename);
        public abstract byte[] ReadAllBytes(string filename);
        public abstract void WriteAllByte(string filename, byte[] input);
        public abstract void AppendAllBytes(string filename, byte[] input);
        public abstract void DeleFile(string filename);
        public abstract void Share(string filename);
    }
}
