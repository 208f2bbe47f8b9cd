using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
    //##############################################################################
    //                             PreVertexBuffer2D class
    //##############################################################################

    public class PreVertexBuffer2D
    {
        public CustomVertex.TransformedTextured v0;
        public CustomVertex.TransformedTextured v1;
        public CustomVertex.TransformedTextured v2;
        public CustomVertex.TransformedTextured v3;
    }

    //##############################################################################
    //                             PreVertexBuffer class
    //##############################################################################

    public class PreVertexBuffer
    {
        public CustomVertex.PositionColoredTextured v0;
        public CustomVertex.PositionColoredTextured v1;
        public CustomVertex.PositionColoredTextured v2;
        public CustomVertex.PositionColoredTextured v3;
    }
}
