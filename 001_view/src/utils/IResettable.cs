/*
 * Declares one parameterless ResetPrefab method that implementing types must provide.
 */
namespace utils
{
    public interface IResettable
    {
        void ResetPrefab();
    }
}
