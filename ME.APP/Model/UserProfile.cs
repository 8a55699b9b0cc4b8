namespace ME.APP.Model
{
    /// <summary>The user's profile, or a Message when the service refuses a request.</summary>
    public class UserProfile
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string Message { get; set; }
    }
}
