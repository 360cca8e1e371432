namespace Solterix.Common
{
    /// <summary>
    /// One instance of T per process, created on first access.
    /// </summary>
    public static class Singleton<T> where T : class, new()
    {
        static readonly object _lock = new object();
        static T _instance;

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new T());
                }
            }
        }
    }
}
