namespace DXRender_4
{
    /// <summary>
    /// The library's maths type, which the editor subclasses as MathFace; no member of it is called.
    /// </summary>
    public class CommonMath
    {
    }
}
