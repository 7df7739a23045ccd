// Stand-in for Unity's Debug: writes errors to standard error.
namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }
}
