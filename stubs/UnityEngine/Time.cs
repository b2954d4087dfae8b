// Stand-in for UnityEngine.Time (Unity engine): the frame loop's clock (Engine.cs), advancing by
// a fixed Engine.FrameTime each frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time
        {
            get { return (float)Engine.time; }
        }

        public static float deltaTime
        {
            get { return Engine.FrameTime; }
        }

        public static float fixedTime
        {
            get { return (float)Engine.time; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(Engine.time - Engine.levelLoadTime); }
        }
    }
}
