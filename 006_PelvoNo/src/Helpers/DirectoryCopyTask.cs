namespace PelvoNo
{
    /// <summary>
    /// One folder of a directory copy: where it is read from and where it is written to.
    /// </summary>
    public class DirectoryCopyTask
    {
        public DirectoryCopyTask(string source, string target)
        {
            Source = source;
            Target = target;
        }

        public string Source { get; }
        public string Target { get; }
    }
}
