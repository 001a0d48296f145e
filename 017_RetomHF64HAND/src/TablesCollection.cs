/*
 * Holds measurement points in three observable tables. Each point keeps a raw X and Y with
 * per-axis scale factors, offsets, a type code and resistance and voltage values. The lower-case x
 * and y recompute display coordinates from these on every read.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace RetomHF64_HAND
{
    public class TablesCollectionPanorama
	{
		public TablesCollectionPanorama()
		{
			// Each new collection starts with exactly three empty tables.
			Tables = new ObservableCollection<MeasuresTablePanorama>() { new MeasuresTablePanorama(), new MeasuresTablePanorama(), new MeasuresTablePanorama() };
		}
		public ObservableCollection<MeasuresTablePanorama> Tables { get; set; }
	}

	public class MeasuresTablePanorama
	{
		public MeasuresTablePanorama()
		{
			Measures = new ObservableCollection<MeasurementPanorama>();
		}

		public ObservableCollection<MeasurementPanorama> Measures { get; set; }
	}

	#region MeasurementPanorama - измерение
	public class MeasurementPanorama
	{
		public MeasurementPanorama(double f, double Amplizm, byte iType = 0, double r1 = 75, double Ugen = 1, double r2 = 75, double delitelX = 1, double delitelY = 1, double offsetX = 0, double offsetY = 0)
		{
			bType = iType;
			X = f;
			Uген = Ugen;
			R1 = r1;
			R2 = r2;

			dDelitelX = delitelX;
			dDelitelY = delitelY;
			dOffsetX = offsetX;
			dOffsetY = offsetY;

			Y = Amplizm;
		}

		public byte bType { get; set; } // 0 = V, 1 = мВт, 2=дБм

		public double dDelitelY { get; set; }
		public double dDelitelX { get; set; }
		public double dOffsetY { get; set; }
		public double dOffsetX { get; set; }

		public double Y { get; set; }
		public double X { get; set; }
		public double Uген { get; set; }
		public double R1 { get; set; }
		public double R2 { get; set; }


		double _y = 0;
		public double x
		{
			get
			{
				// Scale comes before offset, so X=1000, dDelitelX=0.001, dOffsetX=2 gives 3.
				_x = X * dDelitelX + dOffsetX;
				return _x;
			}
			set
			{
				_x = value;
			}
		}
		double _x = 0;
		public double y
		{
			get
			{
				// Unlike x, the Y offset is added before the conversion, together with the type,
				// resistances and generator voltage.
				_y =  proc_func_const.proc.ConvertVTodB(Y + dOffsetY, bType, R1, Uген, R2);
				
				// For any type code other than 0, the converted value is returned without
				// dDelitelY.
				if (bType == 0) // переведено в дБ - если Фаза - то нельзя умножать - она либо 0 - 361, либо (-180) - (+180)
				{
					_y *= dDelitelY;
				}

				return _y;
			}
			set
			{
				_y = value;
			}
		}
	}
	#endregion

}
