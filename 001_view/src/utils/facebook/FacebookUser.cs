namespace utils.facebook
{
    public static class FacebookUser
    {
        /// <summary>URL of a Facebook user's picture ("small", "normal", "large", "square").</summary>
        public static string GetPicURLFromID(string fbUserId, string type = "normal")
        {
            return string.Format("https://graph.facebook.com/{0}/picture?type={1}", fbUserId, type);
        }
    }
}
