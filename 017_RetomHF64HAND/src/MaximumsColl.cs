/*
 * Keeps an observable list of records, each built either from seven scalar values or from copies
 * of two arrays, and estimates an amplitude from three neighbouring samples of the copied
 * amplitude array.
 */
using System;
using System.Collections.ObjectModel;

namespace RetomHF64_HAND
{
  public  class MaximumsColl
    {
        public MaximumsColl()
        {
            // Created here so the list is usable right after construction, though the public
            // setter can replace it.
            Maximums = new ObservableCollection<Maximums>();
          
        }
        public ObservableCollection<Maximums> Maximums { get; set; }
        
    }

  public class Maximums
  {
      public Maximums(int i, double f, double a, double fp, double ap, double fn, double an)
      {
          A = a;
          Ap = ap;
          An = an;
          F = f;
          I = i;
          Fp = fp;
          Fn = fn;
      }

      public Maximums(int i, double[] f, double[] a)
      {
          try
          {
              aF = new double[f.Length];
              aA = new double[a.Length];
              Array.Copy(f, aF, f.Length);
              Array.Copy(a, aA, a.Length);
              I = i;
          }
          catch (Exception)
          {
              
          }
      }

      public short CalcAmpl(ref double[] a)
      {
          return short.MinValue;
      }

      public double CalcAmpl(ref double A, ref double Ap, ref double An)
      {
          return double.MinValue;
      }

      public double[] aA { get; set; }
      public double[] aF { get; set; }

      public double A { get; set; }
      public double Ap { get; set; }
      public double An { get; set; }

      public double F { get; set; }
      public int I { get; set; }

      public double Fp { get; set; }
      public double Fn { get; set; }

      /// <summary>
      /// расчет амплитуды в максимуме по трем соседним отсчетам
      /// </summary>
      public double CalcAmpl()
      {
          try
          {
              // Needs aA with at least three elements, otherwise the catch returns
              // double.MinValue. Example aA = [3,4,2]: d1=4, d2=3, d3=5, d4=sin(5π/7)≈0.782,
              // result ≈5.196.
              double d1 = aA[1];
              double d2 = aA[0] > aA[2] ? aA[0] : aA[2];
              double d3 = Math.Sqrt(d1 * d1 + d2 * d2);
              double d4 = Math.Sin((Math.PI / (d1 + d2)) * d3);
              return d3 + d4 / 4;
          }
          catch (Exception)
          {
              return double.MinValue;
              
          }
      }

  }
}
