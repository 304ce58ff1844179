/*
 * Pairs a Name with a Directory string; lists of these are stored as JSON in user settings.
 */
namespace database.tools.dev.Models
{
    public class TFSWorkSpaceModel
    {
        public string Name
        {
            get;
            set;
        }
        public string Directory
        {
            get;
            set;
        }
    }
}
