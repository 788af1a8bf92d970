/*
 * Wraps one calibration profile for COM clients: Open loads it into a single field, most other
 * methods read and change it, and SaveAs writes it back. Measured Lab patches arrive as _labResult
 * arrays. SetCurrentValues stores them in the grid and black ramp. CalcNewLin and CalcLinForInk
 * rebuild the LinCorr table by pairing the patches with target Lab values, resampling at 21 points
 * and fitting Akima curves. The statistic and delta methods send each single-ink patch, with its
 * target, through analyze to a processor object. The isCs* checks on the output color space decide
 * which ramps and ink channels take part.
 */
using System;
using System.Runtime.InteropServices;
using QUARORIO.ColorManagement.Profile;
using QUARORIO.ColorManagement.Interpolation;
using QUARORIO.ColorManagement;
using System.Diagnostics;

namespace cp_mxc
{
  /// <summary>
  /// COM-exposed class with no generated class interface, so COM clients reach it only through the
  /// interfaces it implements.
  /// </summary>
  [
    Guid("74CFB759-34EA-453b-9ADF-AA19DCF35308"), 
    ComVisible(true), 
    ClassInterface(ClassInterfaceType.None)
  ]
  public class CalculateCalibration: ICalculateCalibration, ICalculateLinearisationManaged
  {
    /// <summary>
    /// Activator.CreateInstance uses this type, so each linearization call creates a fresh instance
    /// through the parameterless constructor.
    /// </summary>
    static Type _typeLinearizer = typeof(Linearizer);

    /// <summary>
    /// Only Open assigns this field. Most other methods dereference it, so calling them before Open
    /// raises NullReferenceException.
    /// </summary>
    private Profile calibration;

    /// <summary>
    /// Reads the 16 bytes of a native _GUID in field order: a 32-bit value, two 16-bit values, then
    /// eight single bytes. This matches the parameters of the Guid constructor. Multi-byte fields
    /// are read in the machine's byte order.
    /// </summary>
    unsafe private static Guid FromGUID(_GUID* guid)
    {
      byte* bytes = (byte*)guid;
      return new Guid(*(UInt32*)bytes, *(UInt16*)(bytes + 4),
        *(UInt16*)(bytes + 6), bytes[8], bytes[9], bytes[10],
        bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
    }
        
    public CalculateCalibration()
    {
    }
    
    /// <summary>
    /// Replaces the held profile with the one read from fName. Changes made to the previous profile
    /// and not saved are lost.
    /// </summary>
    public virtual void Open(string fName)
    {
        ProfileSerializer profileSerializer = new ProfileSerializer();
        this.calibration = profileSerializer.ReadProfile(fName);
    }
    
    public virtual Profile GetProfile()
    {
        return this.calibration;
    }

    /// <summary>
    /// Writes the held profile as it stands, including all changes made by the calculation methods
    /// since Open.
    /// </summary>
    public virtual void SaveAs(string fName)
    {
        ProfileSerializer profileSerializer = new ProfileSerializer();
        profileSerializer.SaveProfile(fName, this.calibration);
    }
    
    /// <summary>
    /// Stores measured Lab values in the profile. The file measures in the grid are reset before
    /// any item is written, and then each item is routed by its rounded CMYK values. The loop runs
    /// over items.Length, and nCount is not read.
    /// </summary>
    public virtual void SetCurrentValues(int nCount, _labResult[] items)
    {
      ProfileModifier pr = new ProfileModifier(this.calibration);
      pr.ResetMeasureValuesInGrid(Fulcrum.MeasureType.FileMeasures);
      for (int i = 0; i < items.Length; i++)
      {
        Fulcrum temp;
        try
        {
          int[] index;
          // When all four inks round to 0 (for example c=0.4), the item is the paper patch. Its
          // Lab is stored both at the grid origin and at the first point of the black ramp.
          if (Math.Round(items[i].c) == 0 && Math.Round(items[i].m) == 0
            && Math.Round(items[i].y) == 0 && Math.Round(items[i].k) == 0)
          {
              index = new int[] { 0, 0, 0 };
              temp = calibration.Grid[index];
              temp[Fulcrum.Measures.L] = items[i].L;
              temp[Fulcrum.Measures.a] = items[i].a;
              temp[Fulcrum.Measures.b] = items[i].b;
              index = new int[] { 0 };
              temp = calibration.CalBlack[index];
              temp[Fulcrum.Measures.L] = items[i].L;
              temp[Fulcrum.Measures.a] = items[i].a;
              temp[Fulcrum.Measures.b] = items[i].b;
          }
          else if (Math.Round(items[i].k) == 0)
          {
            // When k rounds to 0, the grid node is looked up by the unrounded c, m and y. A null
            // index means no node matches, and the item is dropped.
            double[]  d = {items[i].c, items[i].m, items[i].y};
            index = this.calibration.Grid.GetIndex(d);
            if (index != null)
            {
              temp = calibration.Grid[index];
              temp[Fulcrum.Measures.L] = items[i].L;
              temp[Fulcrum.Measures.a] = items[i].a;
              temp[Fulcrum.Measures.b] = items[i].b;
            }
          }
          else
          {
              // Every other item goes to the black ramp and is looked up by k alone. Its c, m and
              // y are not used here.
              double[] dK = { items[i].k };
              index = this.calibration.CalBlack.GetIndex(dK);
            if (index != null)
            {
              temp = calibration.CalBlack[index];
              temp[Fulcrum.Measures.L] = items[i].L;
              temp[Fulcrum.Measures.a] = items[i].a;
              temp[Fulcrum.Measures.b] = items[i].b;
            }
          }
        }
        catch (ArgumentException )
        {
          // A lookup that rejects the coordinates skips only that item, and the remaining items
          // are still stored.
          continue;
        }
      }
    }

    /// <summary>
    /// Recomputes the profile from the measurements stored by SetCurrentValues: first the static
    /// RGB part, then the black ramp from lightness only.
    /// </summary>
    public virtual void CalcFromCurrentValues()
    {
      CalibrationCalculator tmpCalCalc = new CalibrationCalculator(this.calibration);
      tmpCalCalc.FromCurrentsStaticRGB();
      tmpCalCalc.BlackFromCurrentsLightnessOnly();
      return;
    }
    
    /// <summary>
    /// Reports the average and maximum deltaE for colour and black, as computed by
    /// CalibrationCalculator from the held profile.
    /// </summary>
    public virtual void GetDeltaE(ref double aveColor, ref double maxColor, ref double aveBlack,ref double maxBlack)
    {
      CalibrationCalculator tmpCalCalc = new CalibrationCalculator(this.calibration);
      tmpCalCalc.Deltas(out aveColor, out maxColor, out aveBlack, out maxBlack);
      return;
    }
    
    /// <summary>
    /// Rebuilds the enabled secondary-ink columns of LinCorr. Targets from each enabled gamut ramp
    /// are concatenated in R, O, G, B, V order. The linearizer pairs them with the nCount patches
    /// and returns 21 samples. One Akima curve is fitted per ramp and then evaluated at the index
    /// of each fulcrum.
    /// </summary>
    public virtual void CalcNewLin(int nCount, _labResult[] pResults)
    {  
      try
      {
        ILinearizer linearizer = Activator.CreateInstance(_typeLinearizer) as ILinearizer;
        int nRedPlatesCount = 0, nOrangePlatesCount = 0, nGreenPlatesCount = 0;
        int nBluePlatesCount = 0, nVioletPlatesCount = 0;
        _labResult[] pTargetValues = null, pInterR = null;
        // Each enabled ramp adds one target per ink step. Disabled ramps add none, so nTotalCount
        // is the sum of the enabled step counts.
        if (this.isCsR()) { nRedPlatesCount = this.calibration.GamutCMYR.InkSteps.Length; };
        if (this.isCsO()) { nOrangePlatesCount = this.calibration.GamutCMYO.InkSteps.Length; };
        if (this.isCsG()) { nGreenPlatesCount = this.calibration.GamutCMYG.InkSteps.Length; };
        if (this.isCsB()) { nBluePlatesCount = this.calibration.GamutCMYB.InkSteps.Length; };
        if (this.isCsV()) { nVioletPlatesCount = this.calibration.GamutCMYV.InkSteps.Length; };
        int nTotalCount = nVioletPlatesCount + nBluePlatesCount + nGreenPlatesCount + nOrangePlatesCount + nRedPlatesCount;
        pTargetValues = new _labResult[nTotalCount];
        // The 21 samples line up with xVals below: 0, 5, …, 100.
        pInterR = new _labResult[21];
        int iCurr = 0;
        if (this.isCsR())
        {
          for (int i = 0; i < nRedPlatesCount; i++)
          {
            // When orange is also present, red targets use the m column and orange targets the c
            // column. The red curve below reads m to match.
            if (this.isCsO())
            {
              pTargetValues[iCurr + i].c = 0;
              // Ramp position in percent. With 11 ink steps, i=0..10 gives 0, 10, …, 100.
              pTargetValues[iCurr + i].m = (100 / ((double)nRedPlatesCount - 1)) * i;
            }
            else
            {
              pTargetValues[iCurr + i].c = (100 / ((double)nRedPlatesCount - 1)) * i;
              pTargetValues[iCurr + i].m = 0;
            }
            pTargetValues[iCurr + i].y = 0;
            pTargetValues[iCurr + i].k = 0;
            // Only the last gamut index varies, so each target is the Lab along this ramp with the
            // other coordinates at 0.
            Lab tmp = this.calibration.GamutCMYR[0, 0, 0, i];
            pTargetValues[iCurr + i].L = tmp.L;
            pTargetValues[iCurr + i].a = tmp.a;
            pTargetValues[iCurr + i].b = tmp.b;
          }
          // Moves the write offset forward so the next ramp's targets follow directly after this
          // ramp's.
          iCurr += nRedPlatesCount;
        };
        if (this.isCsO())
        {
          for (int i = 0; i < nOrangePlatesCount; i++)
          {
            int iIndex = iCurr + i;
            pTargetValues[iIndex].c = (100 / ((double)nOrangePlatesCount - 1)) * i;
            pTargetValues[iIndex].m = 0;
            pTargetValues[iIndex].y = 0;
            pTargetValues[iIndex].k = 0;
            Lab tmp = this.calibration.GamutCMYO[0, 0, 0, i];
            pTargetValues[iIndex].L = tmp.L;
            pTargetValues[iIndex].a = tmp.a;
            pTargetValues[iIndex].b = tmp.b;
          }
          iCurr += nOrangePlatesCount;
        }
        if (this.isCsG())
        {
          for (int i = 0; i < nGreenPlatesCount; i++)
          {
            int iIndex = iCurr + i;
            pTargetValues[iIndex].c = 0;
            pTargetValues[iIndex].m = (100 / ((double)nGreenPlatesCount - 1)) * i;
            pTargetValues[iIndex].y = 0;
            pTargetValues[iIndex].k = 0;
            Lab tmp = this.calibration.GamutCMYG[0, 0, 0, i];
            pTargetValues[iIndex].L = tmp.L;
            pTargetValues[iIndex].a = tmp.a;
            pTargetValues[iIndex].b = tmp.b;
          }
          iCurr += nGreenPlatesCount;
        }
        if (this.isCsB())
        {
          for (int i = 0; i < nBluePlatesCount; i++)
          {
            int iIndex = iCurr + i;
            pTargetValues[iIndex].c = 0;
            pTargetValues[iIndex].m = 0;
            pTargetValues[iIndex].y = (100 / ((double)nBluePlatesCount - 1)) * i;
            pTargetValues[iIndex].k = 0;
            Lab tmp = this.calibration.GamutCMYB[0, 0, 0, i];
            pTargetValues[iIndex].L = tmp.L;
            pTargetValues[iIndex].a = tmp.a;
            pTargetValues[iIndex].b = tmp.b;
          }
          iCurr += nBluePlatesCount;
        }
        if (this.isCsV())
        {
          for (int i = 0; i < nVioletPlatesCount; i++)
          {
            int iIndex = iCurr + i;
            pTargetValues[iIndex].c = 0;
            pTargetValues[iIndex].m = 0;
            pTargetValues[iIndex].y = (100 / ((double)nVioletPlatesCount - 1)) * i;
            pTargetValues[iIndex].k = 0;
            Lab tmp = this.calibration.GamutCMYV[0, 0, 0, i];
            pTargetValues[iIndex].L = tmp.L;
            pTargetValues[iIndex].a = tmp.a;
            pTargetValues[iIndex].b = tmp.b;
          }
          iCurr += nVioletPlatesCount;
        }
        // pInterR receives 21 entries whose c, m and y columns carry the ramp results in the
        // columns chosen above.
        linearizer.linearize(nTotalCount, pTargetValues, nCount, pResults, 21, pInterR);
        
        double[] xVals =  new double[21];
        double[] yValsR =  new double[21]; double[] yValsO = new double[21];
        double[] yValsG =  new double[21]; double[] yValsB = new double[21];
        double[] yValsV = new double[21];
        Akima myAkimaR = null;  Akima myAkimaO = null;
        Akima myAkimaG = null; Akima myAkimaB = null; Akima myAkimaV = null;
        for (int i = 0; i < 21; i++)
        {
          // Input positions 0, 5, …, 100 for the 21 linearizer samples.
          xVals[i] = i*5;
        }
                
        if (this.isCsR())
        {
          for (int i = 0; i < 21; i++)
          {
            if (this.isCsO())
            {
              yValsR[i] = pInterR[i].m;
            }
            else
            {
              yValsR[i] = pInterR[i].c;
            }
          }
          myAkimaR = new Akima(xVals, yValsR);
        };

        if (this.isCsO())
        {
          for (int i = 0; i < 21; i++)
          {
            yValsO[i] = pInterR[i].c;
          }
          myAkimaO = new Akima(xVals, yValsO);
        };

        if (this.isCsG())
        {
          for (int i = 0; i < 21; i++)
          {
            yValsG[i] = pInterR[i].m;
          }
          myAkimaG = new Akima(xVals, yValsG);
        };

        if (this.isCsB())
        {
          for (int i = 0; i < 21; i++)
          {
            yValsB[i] = pInterR[i].y;
          }
          myAkimaB = new Akima(xVals, yValsB);
        };
        
        if (this.isCsV())
        {
          for (int i = 0; i < 21; i++)
          {
            yValsV[i] = pInterR[i].y;
          }
          myAkimaV = new Akima(xVals, yValsV);
        };

        // The first index value of each fulcrum is its input position. Each fitted curve sets one
        // ink on the fulcrum: red sets Y, orange sets M, green sets K, blue sets C and violet sets
        // CS10.
        Fulcrum[] fulcrums = this.calibration.LinCorr.AllFulcrums;
        for (int i = 0; i < fulcrums.Length; i++)
        {
          Fulcrum current = fulcrums[i];
          if (this.isCsR()) { current[ColorSpaceDefinition.Inks.Y] = myAkimaR.f1(current.Index.Values[0]); };
          if (this.isCsO()) { current[ColorSpaceDefinition.Inks.M] = myAkimaO.f1(current.Index.Values[0]); };
          if (this.isCsG()) { current[ColorSpaceDefinition.Inks.K] = myAkimaG.f1(current.Index.Values[0]); };
          if (this.isCsB()) { current[ColorSpaceDefinition.Inks.C] = myAkimaB.f1(current.Index.Values[0]); };
          if (this.isCsV()) { current[ColorSpaceDefinition.Inks.CS10] = myAkimaV.f1(current.Index.Values[0]);}
        }
      }
      catch (ArgumentException ex)
      {
        throw ex;
      }
      catch (Exception erx)
      {
        throw erx;
      }
    }

    /// <summary>
    /// Returns false as soon as any fulcrum's target Lab is exactly 0, 0, 0. Returns true
    /// otherwise, including when there are no fulcrums.
    /// </summary>
    public virtual bool ValidTargetValuesExist()
    {
      Fulcrum[] allFulcrums = this.calibration.LinCorr.AllFulcrums;
      for (int i = 0; i < allFulcrums.Length; i++)
      {
        Fulcrum current = allFulcrums[i];
        if (current.Target.L == 0 && current.Target.a == 0 && current.Target.b == 0)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Linearizes the white extra channel when inkType is CS9; CalcNewLin handles every other ink
    /// type. For white, each fulcrum's current white value and target Lab form the targets, and the
    /// linearizer produces 21 samples. Each fulcrum then gets a new white value from an Akima curve
    /// and a new Current Lab from the measured single-channel patches.
    /// </summary>
    public virtual void CalcLinForInk(int inkType, int nCount, _labResult[] pResults)
    {
      _labResult[] pTargetValues = null;
      _labResult[] pInterWhite = null;
      double[] xVals = null;
      double[] yVals = null;
      Akima myAkimaWhite = null;
      _labResult[] tmp = null;
      double[] sortChannel = null;
      Lab[] sortLab = null;
      AkimaLab myAkimaLab = null;
      Fulcrum current;
      try
      {
        if (inkType != (int)ColorSpaceDefinition.Inks.CS9)
        {
          this.CalcNewLin(nCount, pResults);
          return;
        }
        // A negative index means the profile has no white channel.
        int indexOfWhite = this.calibration.GetIndexOfWhite();
        if (indexOfWhite < 0)
        {
          throw new ArgumentException("White is missing in the calibration");
        }
        ILinearizer linearizer = Activator.CreateInstance(_typeLinearizer) as ILinearizer;
        int nTotalValues = this.calibration.LinCorr.AllFulcrums.GetLength(0);
        pTargetValues = new _labResult[nTotalValues];
        pInterWhite = new _labResult[21];
        
        if (!this.ValidTargetValuesExist())
        {
          throw new ArgumentException("No valid target values exist to calculate new white linearisation!", "No valid target values!");
        }
        // Patches with no c, m or y are moved onto the c axis as 100 minus k. For example, k=30
        // becomes c=70 with k=0. This writes into the elements of the caller's pResults, before
        // the linearizer and the Lab curve read them.
        for (int i = 0; i < nCount; i++)
        {
          if (pResults[i].c == 0 && pResults[i].m == 0 && pResults[i].y == 0)
          {
            pResults[i].c = 100 - pResults[i].k;
            pResults[i].k = 0;
          }
        }
        for (int i = 0; i < nTotalValues; i++)
        {
          // The target input is the fulcrum's current white value, paired with that fulcrum's
          // target Lab.
          pTargetValues[i].c = this.calibration.LinCorr.GetExtraChannelValue(indexOfWhite, i);
          pTargetValues[i].m = 0;
          pTargetValues[i].y = 0;
          pTargetValues[i].k = 0;
          pTargetValues[i].L = this.calibration.LinCorr.AllFulcrums[i].Target.L;
          pTargetValues[i].a = this.calibration.LinCorr.AllFulcrums[i].Target.a;
          pTargetValues[i].b = this.calibration.LinCorr.AllFulcrums[i].Target.b;
        }
        
         
        linearizer.linearize(nTotalValues, pTargetValues, nCount, pResults, 21, pInterWhite);
        xVals = new double[21];
        yVals = new double[21];
        for (int i = 0; i < 21; i++)
        {
          xVals[i] = i * 5;
          yVals[i] = pInterWhite[i].c;
        }
        myAkimaWhite = new Akima(xVals, yVals);
        
        // Counting first and filling second sizes the arrays exactly to the patches with m and y
        // both 0. This includes the patches converted above.
        int tmpCount = 0;
        for (int i = 0; i < nCount; i++)
        {
          if (pResults[i].m == 0 && pResults[i].y == 0)
          {
            ++tmpCount;
          }
        }
        tmp = new _labResult[tmpCount];
        sortChannel = new double[tmpCount];
        sortLab = new Lab[tmpCount];

        tmpCount = 0;
        for (int i = 0; i < nCount; i++)
        {
          if (pResults[i].m == 0 && pResults[i].y == 0)
          {
            tmp[tmpCount] = pResults[i];
            sortChannel[tmpCount] = pResults[i].c;
            tmpCount++;
          }
        }
        
        // Array.Sort orders tmp by its c keys, ascending, so the Lab curve gets increasing x
        // values.
        Array.Sort(sortChannel, tmp);
        for (int i = 0; i < tmpCount; i++)
        {
          sortLab[i] = new Lab(tmp[i].L, tmp[i].a, tmp[i].b);
        }
        myAkimaLab = new AkimaLab(sortChannel, sortLab);

        // The white value comes from the linearized curve and Current from the measured Lab curve,
        // both evaluated at the fulcrum's input position.
        for (int i = 0; i < this.calibration.LinCorr.AllFulcrums.Length; i++)
        {
          current = this.calibration.LinCorr.AllFulcrums[i];
          double fulcIndex = current.Index.Values[0];
          this.calibration.LinCorr.SetExtraChannelValue(indexOfWhite, i, myAkimaWhite.f1(fulcIndex));
          Lab interpolated = myAkimaLab.f(fulcIndex);
          current.Current = interpolated;
        }

      }
      catch (ArgumentException ae)
      {
        throw ae;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// For CS9 only, this refits the measured Lab along the white axis and stores it as each
    /// fulcrum's Current. It then reports the mean and maximum absolute KInChanL over fulcrums
    /// whose target and current are both valid. For any other ink type, avgdL and maxdL stay as the
    /// caller passed them.
    /// </summary>
    public virtual void getDeltaL(Int32 inkType, Int32 nCount, _labResult[] pResults, ref double avgdL, ref double maxdL)
    {
      if (inkType == (int)ColorSpaceDefinition.Inks.CS9)
      {
        int nItemsToDo = 0;
        int i = 0;
        avgdL = 0; maxdL = 0;
        for (i = 0; i < nCount; i++)
        {
          if (pResults[i].m == 0 && pResults[i].y == 0)
          {
            ++nItemsToDo;
          }
        }
        int nDone = 0;
        _labResult[] tmp = new _labResult[nItemsToDo];
        double[] sortChannel = new double[nItemsToDo];
        Lab[] sortLab = new Lab[nItemsToDo];

        for (i = 0; i < nCount; i++)
        {
          if (pResults[i].m == 0 && pResults[i].y == 0)
          {
            tmp[nDone] = pResults[i];
            // The sort key is 100 minus k, read directly from the patch. For example, k=25 gives
            // 75.
            sortChannel[nDone] = 100 - pResults[i].k;
            nDone++;
          }
        }
        Array.Sort(sortChannel, tmp);
        for (i = 0; i < nItemsToDo; i++)
        {
          sortLab[i] = new Lab(tmp[i].L, tmp[i].a, tmp[i].b);
        }
        AkimaLab myAkimaLab = new AkimaLab(sortChannel, sortLab);

        Fulcrum[] current = this.calibration.LinCorr.AllFulcrums;
        for (i = 0; i < current.Length; i++)
        {
          double fulcIndex = current[i].Index.Values[0];
          Lab interpolated = myAkimaLab.f(fulcIndex);
          current[i].Current = interpolated;
        }

        current = this.calibration.LinCorr.AllFulcrums;
        int nCntVals = 0;
        for (i = 0; i < current.Length; i++)
        {
          Fulcrum tmpFul = current[i];
          Lab target = tmpFul.Target;
          Lab curr = tmpFul.Current;
          if (target.IsValid() && curr.IsValid())
          {
            // The sign is dropped before averaging. For example, values -3.0 and 1.2 give avgdL
            // 2.1 and maxdL 3.0.
            double a = Math.Abs(tmpFul[Fulcrum.Measures.KInChanL]);
            nCntVals++;
            avgdL += a;
            if (a > maxdL)
            {
              maxdL = a;
            }
          }
        }
        // When no fulcrum is valid, both results stay 0 and no division by zero occurs.
        if (nCntVals != 0)
        {
          avgdL = avgdL / nCntVals;
        }
      }
      return;
    }

    /// <summary>
    /// Takes the linearization, the output curves and the enabled gamut ramps from another profile
    /// file. The rest of the held profile is kept.
    /// </summary>
    public virtual void setBaseLin(string fName)
    {
      ProfileSerializer profileSerializer = new ProfileSerializer();
      Profile refProfile = profileSerializer.ReadProfile(fName);
      this.calibration.LinCorr = refProfile.LinCorr;
      this.calibration.OutCurves = refProfile.OutCurves;

      // isCsV reads LinCorr.OutCS, so from this point it reflects the LinCorr just taken from the
      // reference profile.
      if (this.isCsR()) { this.calibration.GamutCMYR = refProfile.GamutCMYR; };
      if (this.isCsO()) { this.calibration.GamutCMYO = refProfile.GamutCMYO; };
      if (this.isCsG()) { this.calibration.GamutCMYG = refProfile.GamutCMYG; };
      if (this.isCsB()) { this.calibration.GamutCMYB = refProfile.GamutCMYB; };
      if (this.isCsV()) { this.calibration.GamutCMYV = refProfile.GamutCMYV; };
    }

    /// <summary>
    /// Resets the enabled secondary-ink columns to identity: each fulcrum's value becomes its
    /// LinCorr index, so 40 maps to 40.
    /// </summary>
    public virtual void setRGBLinear()
    {
      if (calibration.LinCorr.AllFulcrums.Length > 0)
      {
        for (int i = 0; i < calibration.LinCorr.AllFulcrums.Length; i++)
        {
          if (this.isCsR()) { calibration.LinCorr.AllFulcrums[i][ColorSpaceDefinition.Inks.Y] = calibration.LinCorr.Index[i]; };
          if (this.isCsO()) { calibration.LinCorr.AllFulcrums[i][ColorSpaceDefinition.Inks.M] = calibration.LinCorr.Index[i]; };
          if (this.isCsG()) { calibration.LinCorr.AllFulcrums[i][ColorSpaceDefinition.Inks.K] = calibration.LinCorr.Index[i]; };
          if (this.isCsB()) { calibration.LinCorr.AllFulcrums[i][ColorSpaceDefinition.Inks.C] = calibration.LinCorr.Index[i]; };
          if (this.isCsV()) { calibration.LinCorr.AllFulcrums[i][ColorSpaceDefinition.Inks.CS10] = calibration.LinCorr.Index[i]; };
        }
      }
    }

    /// <summary>
    /// Applies the same identity reset to the white extra channel, and does nothing when the
    /// profile has no white.
    /// </summary>
    public virtual void setWhiteLinear()
    {
      int whiteIndex = this.calibration.GetIndexOfWhite();
      if (whiteIndex >= 0)
      {
        for (int i = 0; i < calibration.LinCorr.AllFulcrums.Length; i++)
        {
          calibration.LinCorr.SetExtraChannelValue(whiteIndex, i, calibration.LinCorr.Index[i]);
        }
      }
    }

    /// <summary>
    /// For CS9, resizes statistic to the fulcrum count and fills it with LinCorr's own fulcrum
    /// objects; nCount and pResults are not read on that path. Other ink types get patch statistics
    /// from getLinStatistic.
    /// </summary>
    public virtual void getPrelinPartStatistic(int inkType, int nCount, _labResult[] pResults, ref Fulcrum[] statistic)
    {
      if (inkType != (int)ColorSpaceDefinition.Inks.CS9)
      {
        this.getLinStatistic(nCount, pResults, ref statistic);
        return;
      }
      Array.Resize(ref statistic, this.calibration.LinCorr.AllFulcrums.GetLength(0));
      Fulcrum[] previewing = this.calibration.LinCorr.AllFulcrums;
      for (int i = 0; i < previewing.Length; i++)
      {
        Fulcrum fulcrum = previewing[i];
        statistic[i] = fulcrum;
      }
    }

    /// <summary>
    /// Chooses which output ink each measured column stands for, following the ramp-to-ink mapping
    /// of CalcNewLin. Column c is Y for CMYKOGV and M otherwise. Column m is Y for CMYRGB and K
    /// otherwise. Column y is C when blue is present, CS10 for violet, and otherwise CS9, which
    /// StatisticContainer treats as no ink.
    /// </summary>
    public virtual void getLinStatistic(int nCount, _labResult[] pResults, ref Fulcrum[] statistic)
    {
      Table linCorr = this.calibration.LinCorr;
      ColorSpaceDefinition outCS = linCorr.OutCS;
      ColorSpaceDefinition inCS = linCorr.InCS;
      ColorSpaceDefinition.Inks realC;
      if (this.isCsR() && !this.isCsO())
      {
        realC = ColorSpaceDefinition.Inks.Y;
      }
      else
      {
        realC = ColorSpaceDefinition.Inks.M;
      }
      ColorSpaceDefinition.Inks realM;
      if (this.isCsR() && this.isCsO())
      {
        realM = ColorSpaceDefinition.Inks.Y;
      }
      else
      {
        realM = ColorSpaceDefinition.Inks.K;
      }
      ColorSpaceDefinition.Inks realY;
      if (this.isCsB())
      {
        realY = ColorSpaceDefinition.Inks.C;
      }
      else
      {
        realY = (this.isCsV() ? ColorSpaceDefinition.Inks.CS10 :  ColorSpaceDefinition.Inks.CS9);
      }
      
      // The returned array holds one fulcrum per patch that analyze accepted.
      StatisticContainer resultPatches = new StatisticContainer(nCount, linCorr, realC, realM, realY);
      this.analyze(nCount, pResults, resultPatches);
      statistic = resultPatches.GetResult();
    }

    /// <summary>
    /// Returns the mean and maximum deltaE between each accepted patch's measured Lab and its ramp
    /// target.
    /// </summary>
    public virtual void getDeltaE(int nCount, _labResult[] pResults, ref double avgdE, ref double maxdE)
    {
      DeltaCalculator resultPatches = new DeltaCalculator(nCount);
      this.analyze(nCount, pResults, resultPatches);
      resultPatches.GetResult(ref avgdE, ref maxdE);
    }
    
    public virtual void RemovePaperTint()
    {
      CalibrationCalculator obj = new CalibrationCalculator(calibration);
      obj.RemovePaperTone();
    }

    /// <summary>
    /// Passes each single-ink patch in pResults, with its target Lab, to processor. Targets come
    /// from Akima fits of the enabled gamut ramps over 0–100%. A patch is skipped unless exactly
    /// one of c, m, y is above 0 with the other two at 0 and that value is a LinCorr index.
    /// </summary>
    private void analyze(int nCount, _labResult[] pResults, IPatchProcessor processor)
    {
      int nRedPlatesCount = 0, nOrangePlatesCount = 0, nGreenPlatesCount = 0;
      int nBluePlatesCount = 0, nVioletPlatesCount = 0;
      if (this.isCsR()) { nRedPlatesCount = this.calibration.GamutCMYR.InkSteps.Length; };
      if (this.isCsO()) { nOrangePlatesCount = this.calibration.GamutCMYO.InkSteps.Length; };
      if (this.isCsG()) { nGreenPlatesCount = this.calibration.GamutCMYG.InkSteps.Length; };
      if (this.isCsB()) { nBluePlatesCount = this.calibration.GamutCMYB.InkSteps.Length; };
      if (this.isCsV()) { nVioletPlatesCount = this.calibration.GamutCMYV.InkSteps.Length; };
      
      double[]  xValsR =  new double[nRedPlatesCount];
      double[] xValsO = new double[nOrangePlatesCount];
      double[] xValsG = new double[nGreenPlatesCount];
      double[] xValsB = new double[nBluePlatesCount];
      double[] xValsV = new double[nVioletPlatesCount];
      Lab[] valuesR = new Lab[nRedPlatesCount];
      Lab[] valuesO = new Lab[nOrangePlatesCount];
      Lab[] valuesG = new Lab[nGreenPlatesCount];
      Lab[] valuesB = new Lab[nBluePlatesCount];
      Lab[] valuesV = new Lab[nVioletPlatesCount];

      AkimaLab myAkimaLabR, myAkimaLabO, myAkimaLabG, myAkimaLabB, myAkimaLabV;
      Lab target;

      if (this.isCsR())
      {
        for (int i = 0; i < nRedPlatesCount; i++)
        {
          // Ramp positions in percent. For example, 5 steps give 0, 25, 50, 75, 100.
          xValsR[i] = i * (100.0 / ((double)nRedPlatesCount - 1));
          valuesR[i] = calibration.GamutCMYR[0, 0, 0, i];
        }
      };
      if (this.isCsO())
      {
        for (int i = 0; i < nOrangePlatesCount; i++)
        {
          xValsO[i] = i * (100.0 / ((double)nOrangePlatesCount - 1));
          valuesO[i] = calibration.GamutCMYO[0, 0, 0, i];
        }
      };
      if (this.isCsG())
      {
        for (int i = 0; i < nGreenPlatesCount; i++)
        {
          xValsG[i] = i * (100.0 / ((double)nGreenPlatesCount - 1));
          valuesG[i] = calibration.GamutCMYG[0, 0, 0, i];
        }
      };
      if (this.isCsB())
      {
        for (int i = 0; i < nBluePlatesCount; i++)
        {
          xValsB[i] = i * (100.0 / ((double)nBluePlatesCount - 1));
          valuesB[i] = calibration.GamutCMYB[0, 0, 0, i];
        }
      };
      if (this.isCsV())
      {
        for (int i = 0; i < nVioletPlatesCount; i++)
        {
          xValsV[i] = i * (100.0 / ((double)nVioletPlatesCount - 1));
          valuesV[i] = calibration.GamutCMYV[0, 0, 0, i];
        }
      };
      
      myAkimaLabR = new AkimaLab(xValsR, valuesR);
      myAkimaLabO = new AkimaLab(xValsO, valuesO);
      myAkimaLabG = new AkimaLab(xValsG, valuesG);
      myAkimaLabB = new AkimaLab(xValsB, valuesB);
      myAkimaLabV = new AkimaLab(xValsV, valuesV);
      for (int i = 0; i < nCount; i++)
      {
        target = new Lab();
        double realC = pResults[i].c;
        // A patch in the c column uses the red ramp when only red is present and the orange ramp
        // otherwise. This matches the ink getLinStatistic assigns to c.
        if (realC > 0 && pResults[i].m == 0 && pResults[i].y == 0)
        {
          if (!this.isCorrLinIndex(realC)) {continue;}
          if (this.isCsR() && !this.isCsO())
          {
            target = myAkimaLabR.f(pResults[i].c);
          }
          else
          {
            target = myAkimaLabO.f(pResults[i].c);
          }
        }
        else
        {
          // A patch in the m column uses the red ramp when red and orange are both present
          // (CMYRGB) and the green ramp otherwise.
          double realM = pResults[i].m;
          if (realM > 0 && realC == 0 && pResults[i].y == 0)
          {
            if (!this.isCorrLinIndex(realM)) {continue;}
            if (this.isCsR() && this.isCsO())
            {
              target = myAkimaLabR.f(pResults[i].m);
            }
            else
            {
              target = myAkimaLabG.f(pResults[i].m);
            }
          }
          else
          {
            // Patches in the y column go to the blue ramp. If such a patch misses there and violet
            // is also present, the violet ramp is tried.
            if (this.isCsB())
            {
              double realY = pResults[i].y;
              if (realY > 0 && pResults[i].c == 0 && pResults[i].m == 0)
              {
                if (!this.isCorrLinIndex(realY)) { continue; }
                target = myAkimaLabB.f(pResults[i].y);
              }
              else
              {
                if (this.isCsV())
                {
                  realY = pResults[i].y;
                  if (realY > 0 && pResults[i].c == 0 && pResults[i].m == 0 && this.isCorrLinIndex(realY))
                  {
                    target = myAkimaLabV.f(pResults[i].y);
                  }
                  else
                  {  continue; }
                }
                else
                { continue; }
              }
            }
            else
            {
              double realY = pResults[i].y;
              if (this.isCsV() && realY > 0 && pResults[i].c == 0 && pResults[i].m == 0)
              {
                if (!this.isCorrLinIndex(realY)) { continue; }
                target = myAkimaLabV.f(pResults[i].y);
              }
              else
              {
                continue;
              }
            }
          }
        }
        // Reached only once a target has been found; every path that finds none uses continue.
        processor.Process(target, pResults[i]);
      }
    }
    
    /// <summary>
    /// Red is present for CMYRGB and CMYKOGV.
    /// </summary>
    private bool isCsR()
    {
      return this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYRGB ||
        this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYKOGV;
    }

    /// <summary>
    /// Orange is present for CMYKOG, CMYRGB and CMYVBRGG.
    /// </summary>
    private bool isCsO()
    {
      return this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYKOG ||
        this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYRGB || 
        this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYVBRGG;
    }

    /// <summary>
    /// Green is present for every color space type except CMYRGB.
    /// </summary>
    private bool isCsG()
    {
      return this.calibration.OutCS.ColorSpaceType != ColorSpaceDefinition.ColorSpaceTypes.CMYRGB;
    }

    private bool isCsB()
    {
      return this.calibration.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYKOGV;
    }

    /// <summary>
    /// Unlike the other flags, this one reads LinCorr.OutCS rather than calibration.OutCS.
    /// </summary>
    private bool isCsV()
    {
      return this.calibration.LinCorr.OutCS.ColorSpaceType == ColorSpaceDefinition.ColorSpaceTypes.CMYVBRGG;
    }

    /// <summary>
    /// Returns true when v equals any LinCorr index after both are rounded to 2 decimals, so 49.996
    /// matches 50. The fulcrum count serves as the loop bound over Index.
    /// </summary>
    private bool isCorrLinIndex(double v)
    {
      for (int i = 0; i < calibration.LinCorr.AllFulcrums.Length; i++)
      {
        if (Math.Round(v, 2) == Math.Round( this.calibration.LinCorr.Index[i], 2))
        {
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Receives each accepted patch from analyze together with its target Lab. Each implementation
    /// keeps its own write position.
    /// </summary>
    private interface IPatchProcessor
    {
      void Process(Lab target, _labResult result);
    }

    /// <summary>
    /// Keeps one deltaE per processed patch in a buffer sized for all nCount patches. analyze calls
    /// Process at most nCount times, so the buffer cannot overflow.
    /// </summary>
    private class DeltaCalculator : IPatchProcessor
    {
      private double[] deltaE;
      private int nCount;
      private int currItem;

      public DeltaCalculator(int nCount)
      {
        this.nCount = nCount;
        this.deltaE = new double[nCount];
        this.currItem = 0;
      }

      public virtual void Process(Lab target, _labResult result)
      {
        Lab delta = new Lab(result.L, result.a, result.b);
        this.deltaE[this.currItem] = Lab.DeltaE(target, delta);
        currItem++;
      }

      /// <summary>
      /// Slots that were never filled stay 0, so the average counts only non-zero entries while the
      /// maximum scans all of them. For example, entries 2, 0, 4 give an average of 3 and a maximum
      /// of 4. A real patch with a deltaE of exactly 0 is also left out of the average.
      /// </summary>
      public void GetResult (ref double avgdE, ref double maxdE)
      {
       maxdE = 0;
       avgdE = 0; 
       int nCountVals = 0;
       double curr;
       for (int i = 0; i < this.nCount; i++)
       {
        curr = this.deltaE[i];
        if (curr != 0)
        {
         avgdE += curr;
         nCountVals++;
        }
        curr = this.deltaE[i];
        if (curr > maxdE)
        {
         maxdE = curr;
        }
       }
       if (nCountVals != 0)
       {
        avgdE = avgdE/nCountVals;
       }
      }
      
    }

    /// <summary>
    /// Builds one Fulcrum per accepted patch, placing the patch's c, m and y in the output channels
    /// of the inks chosen by getLinStatistic. CS9 marks a column that has no ink.
    /// </summary>
    private class StatisticContainer : IPatchProcessor
    {
      private Fulcrum[] statistic;
      private ColorSpaceDefinition outCS;
      private ColorSpaceDefinition.Inks realC, realM, realY;
      private Table linCorr;
      private int nCount, currItem;

      public StatisticContainer(int nCount, Table linCorr, ColorSpaceDefinition.Inks realC, ColorSpaceDefinition.Inks realM,  ColorSpaceDefinition.Inks realY)
      {
        this.nCount = nCount;
        statistic = new Fulcrum[nCount];
        this.realC = realC; this.realM = realM; this.realY = realY;
        outCS = linCorr.OutCS;
        this.linCorr = linCorr;
        this.currItem = 0;
      }
      
      public virtual void Process(Lab target, _labResult result)
      {
        // The array starts at zero and only mapped channels are set. For example, a 40% c patch
        // with realC=M sets M's channel to 40.
        double[] outVals = new double[outCS.Channels];
        if (realC != ColorSpaceDefinition.Inks.CS9)
        {
          outVals[outCS.Ink2ChannelNo(realC)] = result.c;
        }
        if (realM != ColorSpaceDefinition.Inks.CS9)
        {
          outVals[outCS.Ink2ChannelNo(realM)] = result.m;
        }
        if (realY != ColorSpaceDefinition.Inks.CS9)
        {
          outVals[outCS.Ink2ChannelNo(realY)] = result.y;
        }
        Fulcrum currFulc = new Fulcrum(outCS, outCS, outVals);
        Lab currLabResult = new Lab(result.L, result.a, result.b);
        currFulc.Current = currLabResult;
        currFulc.Target = target;
        // For every mapped ink, the LinCorr value at that column's input is copied. Columns that
        // are 0 for this patch are still looked up, at index 0.
        double[] index = new double[1];
        if (realC != ColorSpaceDefinition.Inks.CS9)
        {
          index[0] = result.c;
          currFulc.Value[realC] = this.linCorr[index][realC];
        }
        if (realM != ColorSpaceDefinition.Inks.CS9)
        {
          index[0] = result.m;
          currFulc.Value[realM] = this.linCorr[index][realM];
        }
        if (realY != ColorSpaceDefinition.Inks.CS9)
        {
          index[0] = result.y;
          currFulc.Value[realY] = this.linCorr[index][realY];
        }
        statistic[currItem] = currFulc;
        currItem++;
      }
      
      /// <summary>
      /// Trims the buffer to the number of Process calls, so skipped patches leave no null entries.
      /// </summary>
      public Fulcrum[] GetResult()
      {
        Array.Resize(ref this.statistic, this.currItem);
        return this.statistic;
      }
    }
  }
}
