// The iTween samples' scene (--scene iTweenSamples): an object for each of MoveSample, RotateSample and SampleInfo.
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static class Samples
    {
        public static void Register()
        {
            // The builder runs when the iTweenSamples scene loads: a camera tagged MainCamera, a
            // cube for each sample at x = -2 and 2, and the SampleInfo object.
            Engine.RegisterScene("iTweenSamples", () =>
            {
                GameObject camera = Node(null, "Main Camera", 0f, 1f, -10f);
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
                Sample<MoveSample>(-2f);
                Sample<RotateSample>(2f);
                Node(null, "SampleInfo").AddComponent<SampleInfo>();
            });
        }

        /// <summary>
        /// The object is named after the component type, e.g. MoveSample.
        /// </summary>
        private static void Sample<T>(float x) where T : MonoBehaviour
        {
            GameObject cube = Node(null, typeof(T).Name, x, 0f, 0f);
            cube.AddComponent<MeshRenderer>();
            cube.AddComponent<T>();
        }
    }
}
