/*
 * Mutable pair of public float coordinates; the parameterless constructor leaves both at zero.
 */
namespace Welletec.Cloud.UI.ViewModels;

public class Point
{
    public float X;
    public float Y;

    public Point() { }

    public Point(float x, float y)
    {
        X = x;
        Y = y;
    }
}
