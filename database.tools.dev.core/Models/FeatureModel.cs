namespace database.tools.dev.core.Models
{
    /// <summary>
    /// ShortName orders feature lists and appears in log messages.
    /// </summary>
    public class FeatureModel
    {
        public int FeatureId { get; set; }

        public string ShortName { get; set; }
    }
}
