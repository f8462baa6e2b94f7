namespace PD.Outputs.Local
{
    /// <summary>
    /// One local file to share.
    /// </summary>
    public class SingleFileLocalPackage
    {
        public SingleFileLocalPackage(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; private set; }
    }
}
