/*
 * Thin subclasses that expose the DXRender_4 render form and math helpers unchanged.
 */
namespace NBA2K12TEXTUREEDITOR
{
    class RenderFace : DXRender_4.RenderForm
    {
        public RenderFace()
        {

        }
    }

    class MathFace : DXRender_4.CommonMath
    {
        public MathFace()
        {

        }
    }

}
