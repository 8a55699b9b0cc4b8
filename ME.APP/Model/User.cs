namespace ME.APP.Model
{
    /// <summary>The signed-in person's profile that a sign-in service answers.</summary>
    public class User
    {
        public string Email { get; set; }
    }
}
