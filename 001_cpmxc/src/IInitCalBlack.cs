/// <summary>
/// Maps one input value to a black profile array and a black limit array.
/// </summary>
public interface IInitCalBlack
    {
        double[] profileBlack(double @in);
        double[] limitBlack(double @in);
    }
