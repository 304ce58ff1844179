namespace database.tools.dev.core.Models
{
    /// <summary>
    /// GetActiveFeatureRolesForRole fills this only for links that are active.
    /// </summary>
    public class FeatureRoleModel
    {
        public int FeatureId { get; set; }

        public int RoleId { get; set; }
    }
}
