namespace audio
{
    public enum Music
    {
        MUSIC_NULL,
        MUSIC_MAIN_MENU,
        MUSIC_GAMEPLAY,
    }
}
