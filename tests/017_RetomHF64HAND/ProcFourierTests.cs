using System;
using Proc;
using Xunit;

namespace Tests.P017
{
    /// <summary>Proc.Fourier / Proc.Complex as the instrument windows use them (spectrum, band filter).</summary>
    public class ProcFourierTests
    {
        const int N = 1024;

        static double[] Tone(int bin, double ampl)
        {
            double[] x = new double[N];
            for (int i = 0; i < N; i++)
                x[i] = ampl * Math.Sin(2 * Math.PI * bin * i / N) + 0.5;
            return x;
        }

        [Fact]
        public void Tone_PeaksInItsBin_WithItsAmplitude()
        {
            // As panorama reads a bin: 2*|X[j]|/N is the tone's peak amplitude.
            Complex[] s = Fourier.FFT(Tone(37, 2.0));
            int iMax = 1;
            for (int j = 1; j < N / 2; j++)
                if (s[j].Abs > s[iMax].Abs) iMax = j;
            Assert.Equal(37, iMax);
            Assert.Equal(2.0, 2 * s[iMax].Abs / N, 6);
            Assert.Equal(0.5, s[0].Re / N, 6);
        }

        [Fact]
        public void InverseOfForward_GivesTheInputBack()
        {
            // IFFT is not scaled: the oscilloscope windows divide its output by N to get the record back.
            double[] x = Tone(5, 1.0);
            for (int i = 0; i < N; i++) x[i] += (i % 7) * 0.01;
            Complex[] y = Fourier.IFFT(Fourier.FFT(x));
            Assert.Equal(N, y.Length);
            for (int i = 0; i < N; i++)
            {
                Assert.Equal(x[i], y[i].Re / N, 9);
                Assert.Equal(0, y[i].Im / N, 9);
            }
        }

        [Fact]
        public void Window_NormK_KeepsTheToneLevel()
        {
            // panorama divides each windowed bin by normKFFT, so the level reads as without a window.
            double[] x = Tone(64, 1.0);
            for (int i = 0; i < N; i++) x[i] -= 0.5;
            double normK;
            Complex[] s = Fourier.FFT(Fourier.Window(x, 1, out normK));
            Assert.Equal(Fourier.koefWindow(1), normK, 2);
            Assert.Equal(1.0, 2 * s[64].Abs / N / normK, 2);
            Fourier.Window(x, 0, out normK);
            Assert.Equal(1.0, normK);
        }
    }
}
