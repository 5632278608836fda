using WPFTaskbarNotifier;

namespace FastLoader
{
    /// <summary>
    /// The notice FastLoader shows in the corner of the screen (low memory, host started).
    /// </summary>
    public class FastLoaderTaskbarNotifier : TaskbarNotifier
    {
        public FastLoaderTaskbarNotifier()
        {
            Title = "FastLoader";
            StayOpenMilliseconds = 3000;
        }
    }
}
