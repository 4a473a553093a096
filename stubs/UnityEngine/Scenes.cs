// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are built by the host's
// registered builders, Engine.RegisterScene) and UnityEngine.Video (a VideoPlayer plays its clip for
// the clip's length, in unscaled time). Nothing is shown.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene { }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Engine.LoadScene(sceneBuildIndex);
            return new AsyncOperation();
        }

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>A placeholder clip: a name, a length in seconds and a size, no frames.</summary>
        public VideoClip(string name, double length, uint width, uint height)
        {
            this.name = name;
            this.length = length;
            this.width = width;
            this.height = height;
        }

        public double length { get; }
        public uint width { get; }
        public uint height { get; }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public bool playOnAwake = true;
        bool requested;
        float playUntil = float.MinValue;
        readonly Texture frame = new Texture();

        public bool isPlaying => Time.unscaledTime < playUntil;
        public Texture texture => isPlaying ? frame : null;

        public void Play() => requested = clip;

        public void Stop()
        {
            requested = false;
            playUntil = float.MinValue;
        }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void Update()
        {
            if (!requested) return;
            requested = false;
            playUntil = Time.unscaledTime + (float)clip.length;
        }
    }
}
