namespace ME.APP.Model
{
    /// <summary>The token reply of the service, or its error.</summary>
    public class LoginJsonResultModel
    {
        public string access_token { get; set; }
        public string expireDate { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
