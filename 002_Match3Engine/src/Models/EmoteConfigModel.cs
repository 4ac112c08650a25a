/*
 * Holds an emote's id together with its button text and message text.
 */
namespace Match3Engine.Models
{
 public class EmoteConfigModel
 {
  public string emoteId;
  public string buttonText;
  public string messageText;
 }
}
