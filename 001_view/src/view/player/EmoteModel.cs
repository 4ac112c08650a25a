/*
 * Holds an emote id with a sound flag, plus four fixed emote id strings.
 */
namespace view.player
{
    public class EmoteModel
    {
        public const string Sad = "Sad";
        public const string Angry = "Angry";
        public const string Laugh = "Laugh";
        public const string Hi = "Hi";

        public string emoteId;
        public bool isSound;
    }
}
