namespace database.tools.dev.core.Models
{
    /// <summary>
    /// One recorded upgrade version; GetVersions lists them highest first.
    /// </summary>
    public class DFVersionModel
    {
        public int VersionNumber { get; set; }
    }
}
