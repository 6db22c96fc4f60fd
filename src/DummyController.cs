using UnityEngine;

namespace EvolvingModularRobots
{
    /// <summary>
    /// Produces a sine wave for one joint. The output always lies within offset ± amplitude.
    /// </summary>
    public class DummyController
    {
        private float amplitude;
        private float phase;
        private float frequency;

        private float offset;

        /// <summary>
        /// Parameter order is amplitude, frequency, phase, offset; RandomDummyController passes its
        /// values in this order.
        /// </summary>
        public DummyController(float amplitude, float frequency, float phase, float offset)
        {
            this.amplitude = amplitude;
            this.phase = phase;
            this.frequency = frequency;
            this.offset = offset;
        }
        /// <summary>
        /// Create a DummyController with a random amplitude, frequency and phase.
        /// </summary>
        /// <returns></returns>
        public static DummyController RandomDummyController()
        {
            // Amplitude is at most π/2 and offset at most ±π, so outputs stay within about ±4.71
            // (3π/2).
            return new DummyController(Random.Range(0f, Mathf.PI / 2), Random.Range(0f, 4f), Random.Range(-Mathf.PI, Mathf.PI), Random.Range(-Mathf.PI, Mathf.PI));
        }

        public float Update(float time)
        {
            //Returns sinus wave position at specified time.
            return amplitude * Mathf.Sin(frequency * time + phase) + offset;
        }
    }
}
