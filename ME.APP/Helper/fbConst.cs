namespace ME.APP.Helper
{
    /// <summary>Facebook sign-in: the app id and secret are the app's own and stay placeholders here.</summary>
    public static class fbConst
    {
        public const string AndroidClientId = "YOUR_FACEBOOK_APP_ID";
        public const string AndroidClientSecret = "YOUR_FACEBOOK_APP_SECRET";
        public const string Scope = "email";
        public const string AuthorizeUrl = "https://www.facebook.com/dialog/oauth/";
        public const string AndroidRedirectUrl = "https://www.facebook.com/connect/login_success.html";
        public const string AccessTokenUrl = "https://graph.facebook.com/oauth/access_token";
        public const string UserInfoUrl = "https://graph.facebook.com/me?fields=email";
        /// <summary>Revokes the app's permissions, so that the next sign-in asks again.</summary>
        public const string AndroidDel = "https://graph.facebook.com/me/permissions?method=delete";
    }
}
