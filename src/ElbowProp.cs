/*
 * Plain data holder for one elbow variant: type name, rating, height and two paired dimension
 * values. The constructor takes height last, after the paired values, which differs from the field
 * order.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

public class ElbowProp
{
    public string Type;
    public double Rating;
    public double Height;
    public double Xmin_Ymin;
    public double Xstd_Ystd;

    public ElbowProp(string type, double rating, double Xmin_Ymin, double Xstd_Ystd, double height)
    {
        Type = type;
        Rating = rating;
        Height = height;
        this.Xmin_Ymin = Xmin_Ymin;
        this.Xstd_Ystd = Xstd_Ystd;
    }
}
