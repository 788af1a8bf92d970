/*
 * Wraps a natively constructed printer profile plus an optional managed color profile, and
 * converts measurement records between native arrays and two-dimensional double arrays.
 * Construction, OnTAC, OnGCR and Dispose all route cleanup through FreeData.
 */
using System;
using System.Runtime.ExceptionServices;
using QUARORIO.ColorManagement;
using QUARORIO.MXEngine.CPMX;

namespace QUARORIO.PrinterProfile
{
	public partial class PrinterProfileMixed : IDisposable
	{
		private unsafe QUARORIO.MXEngine.CPMX.IPrinterProfile* m_printerProfile;
		/// <summary>
		/// Null after construction; GetStatisticSize then falls back to 14 columns.
		/// </summary>
		private QUARORIO.ColorManagement.Profile.Profile m_mxcProfile;

		public unsafe PrinterProfileMixed()
		{
			// FreeData runs before the native object is constructed and the managed profile is
			// cleared.
			FreeData();

			m_printerProfile = NativeMethods.t_PrinterProfile_construct();
			m_mxcProfile		 = null;
		}

		private void OnTAC()
		{
			FreeData();
		}

		private void OnGCR()
		{
			FreeData();
		}

		public int GetStatisticSize()
		{
			int columns;
			QUARORIO.ColorManagement.Profile.Profile profile = m_mxcProfile;
			QUARORIO.ColorManagement.Fulcrum fulcrum;
			// With a profile, the width is the first fulcrum's index count + 7 + its value count,
			// plus one unless the color space is spot, Pantone, opacity, embossing or standard
			// color. Example: 4 index values and 3 values in a non-excluded space give 4 + 7 + 1 +
			// 3 = 15.
			if (profile != null)
			{
				fulcrum = profile.Grid.AllFulcrums[0];
				int extraColumn = ((fulcrum.Value.CS != ColorSpaceDefinition.ColorSpaceTypes.Spot_Colors) && (fulcrum.Value.CS != ColorSpaceDefinition.ColorSpaceTypes.Pantone_Colors) &&
					(fulcrum.Value.CS != ColorSpaceDefinition.ColorSpaceTypes.Opacity_Metrics) && (fulcrum.Value.CS != ColorSpaceDefinition.ColorSpaceTypes.EmbossingData) &&
					(fulcrum.Value.CS != ColorSpaceDefinition.ColorSpaceTypes.StandardColor)) ? 1
					: 0;
				columns = fulcrum.Index.Values.Length + 7 + (extraColumn + fulcrum.Value.Values.Length);
			}
			else
				columns = 14;
			return columns;
		}

		/// <summary>
		/// Copies nCount consecutive native records into rows ordered L, a, b, X, Y, Z, Lum; the
		/// pointer must address at least nCount records.
		/// </summary>
		private unsafe double[,] LabResultsToArray(int nCount, QUARORIO.MXEngine.CPMX.t_labResult* measValues)
		{
			double[,] res = new double[nCount, 7];

			for (int i = 0; i < nCount; i++)
			{
				res[i, 0] = measValues->L;
				res[i, 1] = measValues->a;
				res[i, 2] = measValues->b;
				res[i, 3] = measValues->X;
				res[i, 4] = measValues->Y;
				res[i, 5] = measValues->Z;
				res[i, 6] = measValues->Lum;
				measValues ++;
			}
			return res;
		}

		/// <summary>
		/// Same walk as LabResultsToArray, but with fourteen fields per row.
		/// </summary>
		private unsafe double[,] StatisticToArray(int nCount, QUARORIO.MXEngine.CPMX.t_Statistic* measValues)
		{
			double[,] res = new double[nCount, 14];
			for (int i = 0; i < nCount; i++)
			{
				res[i, 0]	= measValues->Avg;
				res[i, 1]	= measValues->Max;
				res[i, 2]	= measValues->Min;
				res[i, 3]	= measValues->L;
				res[i, 4]	= measValues->a;
				res[i, 5]	= measValues->b;
				res[i, 6]	= measValues->X;
				res[i, 7]	= measValues->Y;
				res[i, 8]	= measValues->Z;
				res[i, 9]	= measValues->deltaL;
				res[i, 10]	= measValues->deltaa;
				res[i, 11]	= measValues->deltab;
				res[i, 12]	= measValues->deltaE;
				res[i, 13]	= measValues->deltaH;
				measValues ++;
			}
			return res;
		}

		private unsafe QUARORIO.MXEngine.CPMX.t_Statistic* ArrayToStatistic(double[,] pResults)
		{
			// The row count comes from the total element count, so a 5 by 14 array gives 70 / 14 =
			// 5.
			int cnt = pResults.Length / 14;
			uint count = (uint)cnt;
			// Each record takes 112 bytes, which is fourteen eight-byte values. The product is
			// clamped to uint.MaxValue instead of wrapping, so 5 records request 560 bytes.
			uint size = count <= uint.MaxValue / 112u ? count * 112u : uint.MaxValue;
			t_Statistic* measValues;

			measValues = (QUARORIO.MXEngine.CPMX.t_Statistic*)NativeMethods.t_malloc(size);
			for (int i = 0; i < cnt; i++)
			{
				(measValues + i)->Avg		= pResults[i, 0];
				(measValues + i)->Max       = pResults[i, 1];
				(measValues + i)->Min		= pResults[i, 2];
				(measValues + i)->L         = pResults[i, 3];
				(measValues + i)->a			= pResults[i, 4];
				(measValues + i)->b			= pResults[i, 5];
				(measValues + i)->X			= pResults[i, 6];
				(measValues + i)->Y			= pResults[i, 7];
				(measValues + i)->Z			= pResults[i, 8];
				(measValues + i)->deltaL    = pResults[i, 9];
				(measValues + i)->deltaa	= pResults[i, 10];
				(measValues + i)->deltab	= pResults[i, 11];
				(measValues + i)->deltaE	= pResults[i, 12];
				(measValues + i)->deltaH	= pResults[i, 13];
			}
			return measValues;
		}

		private QUARORIO.ColorManagement.Profile.Profile GetMxcProfile(string filepathname)
		{
			QUARORIO.ColorManagement.Profile.ProfileSerializer serializer = new QUARORIO.ColorManagement.Profile.ProfileSerializer();
			return serializer.ReadProfile(filepathname);
		}

		/// <summary>
		/// Calls FreeData whether or not disposing is true.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			FreeData();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
