// Stand-in for UnityEngine's Gradient and GradientColorKey (no engine here).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    /// <summary>Colour keys, evaluated by linear interpolation (keys sorted by time).</summary>
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];

        public Color Evaluate(float time)
        {
            GradientColorKey[] keys = colorKeys;
            if (keys == null || keys.Length == 0)
            {
                return Color.white;
            }
            if (time <= keys[0].time)
            {
                return keys[0].color;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    GradientColorKey k0 = keys[i - 1];
                    GradientColorKey k1 = keys[i];
                    float span = k1.time - k0.time;
                    float t = span > 0f ? (time - k0.time) / span : 1f;
                    return Color.Lerp(k0.color, k1.color, t);
                }
            }
            return keys[keys.Length - 1].color;
        }
    }
}
