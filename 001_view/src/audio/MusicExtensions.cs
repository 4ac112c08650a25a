namespace audio
{
    public static class MusicExtensions
    {
        /// <summary>Name of the MasterAudio playlist of this music.</summary>
        public static string GetString(this Music music)
        {
            return music.ToString();
        }
    }
}
