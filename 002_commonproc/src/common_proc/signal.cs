using System;

namespace common_proc
{
    public static class signal
    {
        /// <summary>
        /// Goertzel single-bin DFT: the peak amplitude of the component at freq (Hz) in the first count samples
        /// of data taken at sampleRate (Hz); callers divide by √2 for the RMS value.
        /// </summary>
        public static double goertzel(double sampleRate, double freq, double[] data, int count)
        {
            count = Math.Min(count, data.Length);
            if (count <= 0 || sampleRate <= 0) return 0;
            double w = 2 * Math.PI * freq / sampleRate, coeff = 2 * Math.Cos(w), s1 = 0, s2 = 0;
            for (int i = 0; i < count; i++)
            {
                double s0 = data[i] + coeff * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            double power = s1 * s1 + s2 * s2 - coeff * s1 * s2;
            return 2 * Math.Sqrt(Math.Max(power, 0)) / count;
        }
    }
}
