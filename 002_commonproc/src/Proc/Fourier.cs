using System;

namespace Proc
{
    /// <summary>
    /// A complex number. A struct: callers fill arrays made with new Complex[n] element by element (arr[i].Re = ...).
    /// </summary>
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        /// <summary>Modulus.</summary>
        public double Abs { get { return Math.Sqrt(Re * Re + Im * Im); } }

        public static implicit operator Complex(double d) { return new Complex(d, 0); }
        public static Complex operator +(Complex a, Complex b) { return new Complex(a.Re + b.Re, a.Im + b.Im); }
        public static Complex operator -(Complex a, Complex b) { return new Complex(a.Re - b.Re, a.Im - b.Im); }
        public static Complex operator *(Complex a, Complex b) { return new Complex(a.Re * b.Re - a.Im * b.Im, a.Re * b.Im + a.Im * b.Re); }
        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.Re * b.Re + b.Im * b.Im;
            return new Complex((a.Re * b.Re + a.Im * b.Im) / d, (a.Im * b.Re - a.Re * b.Im) / d);
        }

        public override string ToString() { return string.Format("({0}; {1})", Re, Im); }
    }

    /// <summary>
    /// Discrete Fourier transform of a record: FFT (radix 2 when the length is a power of two), IFFT (not scaled: a
    /// caller divides by N, so IFFT(FFT(x)) / N gives x back) and the weighting windows chosen by number (0 - none, 1 - Hann, 2 - Hamming,
    /// 3 - Blackman).
    /// </summary>
    public static class Fourier
    {
        public static Complex[] FFT(double[] x)
        {
            Complex[] c = new Complex[x.Length];
            for (int i = 0; i < x.Length; i++)
                c[i].Re = x[i];
            return Transform(c, false);
        }

        public static Complex[] FFT(Complex[] x)
        {
            return Transform((Complex[])x.Clone(), false);
        }

        public static Complex[] IFFT(Complex[] x)
        {
            return Transform((Complex[])x.Clone(), true);
        }

        /// <summary>
        /// The record weighted by window iTypeWindow; normK is the window's amplitude factor (its mean), by which a
        /// caller divides the spectrum so that a tone reads the same level as without a window.
        /// </summary>
        public static Complex[] Window(double[] x, int iTypeWindow, out double normK)
        {
            Complex[] c = new Complex[x.Length];
            double sum = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double w = WindowValue(iTypeWindow, i, x.Length);
                sum += w;
                c[i].Re = x[i] * w;
            }
            normK = x.Length > 0 ? sum / x.Length : 1;
            return c;
        }

        /// <summary>The amplitude factor of window iTypeWindow (the mean of its weights).</summary>
        public static double koefWindow(int iTypeWindow)
        {
            switch (iTypeWindow)
            {
                case 1: return 0.5;
                case 2: return 0.54;
                case 3: return 0.42;
                default: return 1;
            }
        }

        static double WindowValue(int iTypeWindow, int i, int n)
        {
            double a = n > 1 ? 2 * Math.PI * i / (n - 1) : 0;
            switch (iTypeWindow)
            {
                case 1: return 0.5 - 0.5 * Math.Cos(a);
                case 2: return 0.54 - 0.46 * Math.Cos(a);
                case 3: return 0.42 - 0.5 * Math.Cos(a) + 0.08 * Math.Cos(2 * a);
                default: return 1;
            }
        }

        static Complex[] Transform(Complex[] c, bool inverse)
        {
            int n = c.Length;
            double sign = inverse ? 1 : -1;
            if (n < 2)
                return c;
            if ((n & (n - 1)) != 0)
            {
                // Not a power of two: the plain sum.
                Complex[] r = new Complex[n];
                for (int k = 0; k < n; k++)
                    for (int j = 0; j < n; j++)
                    {
                        double a = sign * 2 * Math.PI * ((long)k * j % n) / n;
                        r[k].Re += c[j].Re * Math.Cos(a) - c[j].Im * Math.Sin(a);
                        r[k].Im += c[j].Re * Math.Sin(a) + c[j].Im * Math.Cos(a);
                    }
                return r;
            }
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    Complex t = c[i]; c[i] = c[j]; c[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double a = sign * 2 * Math.PI / len;
                Complex w = new Complex(Math.Cos(a), Math.Sin(a));
                for (int i = 0; i < n; i += len)
                {
                    Complex wk = new Complex(1, 0);
                    for (int k = 0; k < len / 2; k++)
                    {
                        Complex u = c[i + k];
                        Complex v = c[i + k + len / 2] * wk;
                        c[i + k] = u + v;
                        c[i + k + len / 2] = u - v;
                        wk = wk * w;
                    }
                }
            }
            return c;
        }
    }
}
