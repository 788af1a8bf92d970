/// <summary>
/// Turns an input array of values into an output profile array.
/// </summary>
public interface IInitEngine
    {       
        double[] profile(double[] @in);
    }
