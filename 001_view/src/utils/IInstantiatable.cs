/*
 * Declares one parameterless Init method that implementing types must provide.
 */
namespace utils
{
    public interface IInstantiatable
    {
        void Init();
    }
}
