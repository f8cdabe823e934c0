/// <summary>
/// The one instance of T, made on first use; Init runs once, right after it is made.
/// </summary>
public class Singleton<T> where T : Singleton<T>, new()
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new T();
                instance.Init();
            }
            return instance;
        }
    }

    public virtual void Init()
    {
    }
}
