namespace ME.APP.Helper
{
    /// <summary>The app's settings and the state that its screens share.</summary>
    public static class GlobalConstants
    {
        public const string AppName = "MathAndEnglish";

        // Google sign-in: the client ids are the app's own and stay placeholders here.
        public const string iOSClientId = "your-ios-client-id.apps.googleusercontent.com";
        public const string iOSRedirectUrl = "com.googleusercontent.apps.your-ios-client-id:/oauth2redirect";
        public const string AndroidClientId = "your-android-client-id.apps.googleusercontent.com";
        public const string AndroidRedirectUrl = "com.googleusercontent.apps.your-android-client-id:/oauth2redirect";
        public const string Scope = "https://www.googleapis.com/auth/userinfo.email";
        public const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
        public const string AccessTokenUrl = "https://www.googleapis.com/oauth2/v4/token";
        public const string UserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";

        public static string Variable_Email;
        public static string Variable_Token;
        /// <summary>Set after a password reset, so that the login screen tells that the new password was sent.</summary>
        public static bool Variable_Password_Change;
        public static int Points;
        /// <summary>"A" Novice, "B" Competent, "C" Expert.</summary>
        public static string GameLevel = "A";
        /// <summary>True while the level popup is opened from the home screen, where a pick only stores the level.</summary>
        public static bool IsHome;
        /// <summary>0 while a word is open, 1 once its word round is solved, 2 once its synonym round is.</summary>
        public static int IsWordCompleted;
        public static WrapLayout textBoxes;
        public static WrapLayout vowelBoxes;
    }
}
