using SQLite;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// The saved sign-in of a user (table LoginSettings).
    /// </summary>
    [Table("LoginSettings")]
    public class LoginRecord
    {
        [PrimaryKey, Column("UserId")]
        public string UserId { get; set; }

        [Column("RefreshToken")]
        public string RefreshToken { get; set; }

        [Column("LocationUri")]
        public string LocationUri { get; set; }

        [Column("DalradexUserId")]
        public string DalradexUserId { get; set; }

        [Column("DalradexUserType")]
        public string DalradexUserType { get; set; }

        [Column("NabToken")]
        public string NabToken { get; set; }

        [Column("DvToken")]
        public string DvToken { get; set; }

        [Column("LineOfBusiness")]
        public int LineOfBusiness { get; set; }

        [Column("PlanCode")]
        public string PlanCode { get; set; }

        [Column("InstructionalContentShown")]
        public bool InstructionalContentShown { get; set; }

        [Column("KeepMeLoggedIn")]
        public bool KeepMeLoggedIn { get; set; }
    }
}
