namespace database.tools.dev.core.Models
{
    /// <summary>
    /// GetRoles lists these ordered by ShortName.
    /// </summary>
    public class RoleModel
    {
        public int RoleId { get; set; }

        public string ShortName { get; set; }
    }
}
