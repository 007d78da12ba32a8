// Stand-in for the engine, UnityEngine, which can't be had here: only what the plugin and the game
// stand-in use.
namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Lets "if (obj)" test a reference; false for null.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null);
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Debug
    {
        /// <summary>
        /// The game's log: one line on standard output.
        /// </summary>
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }
}
