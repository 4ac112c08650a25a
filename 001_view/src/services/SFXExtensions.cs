namespace services
{
    public static class SFXExtensions
    {
        /// <summary>Name of the MasterAudio sound group of this sound.</summary>
        public static string GetString(this SFX sfx)
        {
            return sfx.ToString();
        }

        /// <summary>Musical cues (sequences and stingers) lower the playlist while they play.</summary>
        public static bool IsMusicalCue(this SFX sfx)
        {
            var name = sfx.ToString();
            return name.StartsWith("CUE_") || name.Contains("STINGER");
        }
    }
}
