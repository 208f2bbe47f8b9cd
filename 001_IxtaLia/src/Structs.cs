using System.Drawing;

namespace IxtaLia
{
    //##############################################################################
    //                             ComboBoxItem struct
    //##############################################################################

    public struct ComboBoxItem
    {
        public string ItemText;
        public object ItemData;
        public Rectangle ItemRect;
        public bool IsItemVisible;
    }

    //##############################################################################
    //                             DS2DQuadVertex struct
    //##############################################################################

    public struct DS2DQuadVertex
    {
        public float X;
        public float Y;
        public float Z;
        public uint color;
        public float Tu1;
        public float Tv1;
        public float Tu2;
        public float Tv2;
    }

    //##############################################################################
    //                             ListBoxItem class
    //##############################################################################

    public class ListBoxItem
    {
        public string ItemText;
        public object ItemData;
        public Rectangle ItemRect;
        public bool IsItemSelected;
    }
}
