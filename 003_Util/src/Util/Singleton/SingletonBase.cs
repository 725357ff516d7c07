namespace Util.Singleton
{
    /// <summary>
    /// 最初に読まれた時に作られるインスタンス。Disposeで捨て、次に読まれた時に作り直す。
    /// </summary>
    public class SingletonBase<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }

        /// <summary>
        /// Clears the shared field even when called on an instance other than Instance.
        /// </summary>
        public virtual void Dispose()
        {
            instance = null;
        }
    }
}
