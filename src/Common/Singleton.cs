/*
 * Lazily creates a single instance of the derived type on the first read of Instance, using
 * Activator, and caches it in a static field.
 */
namespace VLMagneticEngine.Common
{
    public abstract class Singleton<T> where T : Singleton<T>
    {
        private static T _instance;
        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = typeof(T).IsValueType ? default(T) : System.Activator.CreateInstance<T>();
                return _instance;
            }
        }
        protected Singleton()
        {

        }
    }
}
