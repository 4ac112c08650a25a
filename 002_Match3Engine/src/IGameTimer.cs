/*
 * Declares timer operations: start, pause, resume, add time, stop, dispose and read remaining
 * time.
 */
namespace Match3Engine
{
 public interface IGameTimer
 {
  float RemainingTime();
  void Add(float timeToAdd);
  void Pause();
  void Resume();
  void Dispose();
  void Stop();
  void Start(float duration = -1);
 }
}
