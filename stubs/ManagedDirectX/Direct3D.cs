// Stand-in for Managed DirectX (namespace Microsoft.DirectX.Direct3D): a plain renderer that keeps what is set on it and paints 2D sprites and text with System.Drawing.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Direct3D's ResultCode is internal, seen by IxtaLia only (DSGameEngine): the client's frmMain imports
// Direct3D and DirectPlay together and names DirectPlay's ResultCode unqualified.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxtaLia")]

namespace Microsoft.DirectX.Direct3D
{
    #region Enums

    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags { HardwareVertexProcessing = 0x40, PureDevice = 0x10 }

    public enum SwapEffect { Discard = 1 }

    public enum PresentInterval { Immediate = unchecked((int)0x80000000) }

    [Flags]
    public enum PresentFlag { None = 0 }

    public enum MultiSampleType { None = 0 }

    public enum DepthFormat { D16 = 80 }

    public enum Format { Unknown = 0, X8R8G8B8 = 22, R5G6B5 = 23 }

    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2 }

    [Flags]
    public enum SpriteFlags { AlphaBlend = 16 }

    [Flags]
    public enum DrawTextFormat { Left = 0, Center = 1, VerticalCenter = 4, NoClip = 256 }

    public enum FontWeight { Normal = 400, Regular = 400, Bold = 700 }

    public enum CharacterSet { Default = 1 }

    public enum Precision { Default = 0 }

    public enum FontQuality { Default = 0 }

    [Flags]
    public enum PitchAndFamily { DefaultPitch = 0, FamilyDoNotCare = 0 }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 8, Points = 64, Dynamic = 512 }

    public enum Pool { Default = 0, Managed = 1 }

    [Flags]
    public enum Filter { None = 1 }

    [Flags]
    public enum LockFlags { None = 0, NoOverwrite = 0x1000, Discard = 0x2000 }

    [Flags]
    public enum MeshFlags { SystemMemory = 0x110, VbDynamic = 0x200, VbWriteOnly = 0x40, OptimizeCompact = 0x01000000, OptimizeVertexCache = 0x04000000 }

    [Flags]
    public enum VertexFormats { Position = 2, Normal = 16, Diffuse = 64, Texture1 = 256 }

    public enum TextureStageStates { ColorOperation = 1, ColorArgument1 = 2, ColorArgument2 = 3, AlphaOperation = 4, AlphaArgument1 = 5 }

    public enum TextureOperation { Disable = 1, SelectArg1 = 2, Modulate = 4 }

    public enum TextureArgument { Diffuse = 0, TextureColor = 2 }

    public enum Blend { One = 2 }

    public enum PrimitiveType { PointList = 1, LineStrip = 3 }

    public enum TransformType { View = 2, Projection = 3, World = 256 }

    public enum SamplerStageStates { MagFilter = 5, MinFilter = 6 }

    public enum TextureFilter { Linear = 2 }

    public enum StateBlockType { All = 1 }

    [Flags]
    public enum WeldEpsilonsFlags { WeldAll = 1 }

    /// <summary>
    /// The device states CheckCooperativeLevel reports.
    /// </summary>
    internal enum ResultCode { Success = 0, DeviceLost = -2005530520, DeviceNotReset = -2005530519 }

    #endregion
    #region Exceptions

    public class DeviceLostException : Exception
    {
    }

    public class DeviceNotResetException : Exception
    {
    }

    #endregion
    #region Colours and materials

    /// <summary>
    /// A colour with float components 0..1.
    /// </summary>
    [Serializable]
    public struct ColorValue
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public ColorValue(float r, float g, float b, float a)
        {
            Red = r;
            Green = g;
            Blue = b;
            Alpha = a;
        }

        /// <summary>
        /// Components given 0..255.
        /// </summary>
        public ColorValue(int r, int g, int b, int a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        public static ColorValue FromColor(Color cColor)
        {
            return new ColorValue((int)cColor.R, (int)cColor.G, (int)cColor.B, (int)cColor.A);
        }

        public static ColorValue FromArgb(int nArgb)
        {
            return FromColor(Color.FromArgb(nArgb));
        }

        public int ToArgb()
        {
            return Color.FromArgb(ToByte(Alpha), ToByte(Red), ToByte(Green), ToByte(Blue)).ToArgb();
        }

        private static int ToByte(float nValue)
        {
            return (int)(Math.Max(0f, Math.Min(1f, nValue)) * 255f + 0.5f);
        }
    }

    /// <summary>
    /// Colour arithmetic.
    /// </summary>
    public sealed class ColorOperator
    {
        private ColorOperator()
        {
        }

        /// <summary>
        /// Linear interpolation from c1 (s = 0) to c2 (s = 1), per component.
        /// </summary>
        public static ColorValue Lerp(ColorValue c1, ColorValue c2, float s)
        {
            return new ColorValue(c1.Red + s * (c2.Red - c1.Red), c1.Green + s * (c2.Green - c1.Green),
                c1.Blue + s * (c2.Blue - c1.Blue), c1.Alpha + s * (c2.Alpha - c1.Alpha));
        }

        public static Color Lerp(Color c1, Color c2, float s)
        {
            return Color.FromArgb(Lerp(ColorValue.FromColor(c1), ColorValue.FromColor(c2), s).ToArgb());
        }
    }

    public struct Material
    {
        public Color Diffuse;
        public Color Ambient;
        public Color Emissive;
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    #endregion
    #region Vertex formats

    public sealed class CustomVertex
    {
        private CustomVertex()
        {
        }

        public struct PositionColored
        {
            public float X;
            public float Y;
            public float Z;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
        }

        public struct TransformedTextured
        {
        }

        public struct PositionColoredTextured
        {
        }
    }

    public struct WeldEpsilons
    {
    }

    #endregion
    #region Device

    public class PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public int BackBufferCount;
        public MultiSampleType MultiSample;
        public int MultiSampleQuality;
        public SwapEffect SwapEffect;
        public bool Windowed;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
        public PresentFlag PresentFlag;
        public int FullScreenRefreshRateInHz;
        public PresentInterval PresentationInterval;
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinZ;
        public float MaxZ;
    }

    /// <summary>
    /// The render states set on the device (kept; they do not change the stand-in's painting).
    /// </summary>
    public class RenderStateManager
    {
        public bool Lighting;
        public bool AlphaBlendEnable;
        public Blend SourceBlend;
        public Blend DestinationBlend;
        public bool ZBufferWriteEnable;
        public bool PointSpriteEnable;
        public bool PointScaleEnable;
        public float PointSize;
        public float PointSizeMin;
        public float PointScaleA;
        public float PointScaleB;
        public float PointScaleC;
    }

    public class Sampler
    {
        public TextureFilter MinFilter;
        public TextureFilter MagFilter;
    }

    public class SamplerStateManagerCollection
    {
        private Sampler[] m_oaSamplers = new Sampler[16];

        public Sampler this[int nIndex]
        {
            get
            {
                if (m_oaSamplers[nIndex] == null)
                {
                    m_oaSamplers[nIndex] = new Sampler();
                }
                return m_oaSamplers[nIndex];
            }
        }
    }

    public class TextureStage
    {
        public TextureArgument ColorArgument1;
        public TextureArgument ColorArgument2;
        public TextureOperation ColorOperation;
        public TextureOperation AlphaOperation;
        public TextureArgument AlphaArgument1;
    }

    public class TextureStateManagerCollection
    {
        private TextureStage[] m_oaStages = new TextureStage[8];

        public TextureStage this[int nIndex]
        {
            get
            {
                if (m_oaStages[nIndex] == null)
                {
                    m_oaStages[nIndex] = new TextureStage();
                }
                return m_oaStages[nIndex];
            }
        }
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    /// <summary>
    /// The device: keeps its presentation parameters and states, holds a System.Drawing back buffer
    /// the size of the window's client area, and shows it in the window on Present.
    /// </summary>
    public class Device : IDisposable
    {
        private Control m_oRenderWindow;
        private PresentParameters m_oPresentParams;
        private Bitmap m_oBackBuffer;
        private Graphics m_oBackBufferGraphics;
        private RenderStateManager m_oRenderState = new RenderStateManager();
        private SamplerStateManagerCollection m_oSamplerState = new SamplerStateManagerCollection();
        private TextureStateManagerCollection m_oTextureState = new TextureStateManagerCollection();
        private Transforms m_oTransform = new Transforms();
        private Texture[] m_oaTextures = new Texture[8];
        private VertexBuffer m_oStreamSource;

        public event CancelEventHandler DeviceResizing;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            m_oRenderWindow = renderWindow;
            m_oRenderWindow.Resize += new EventHandler(this.RenderWindowResize);
            Reset(presentationParameters);
        }

        #region Kept state

        public PresentParameters PresentationParameters
        {
            get { return m_oPresentParams; }
        }

        public Viewport Viewport;

        public RenderStateManager RenderState
        {
            get { return m_oRenderState; }
        }

        public SamplerStateManagerCollection SamplerState
        {
            get { return m_oSamplerState; }
        }

        public TextureStateManagerCollection TextureState
        {
            get { return m_oTextureState; }
        }

        public Transforms Transform
        {
            get { return m_oTransform; }
        }

        public Material Material;

        public VertexFormats VertexFormat;

        public void SetTransform(TransformType state, Matrix matrix)
        {
            if (state == TransformType.World)
            {
                m_oTransform.World = matrix;
            }
            else if (state == TransformType.View)
            {
                m_oTransform.View = matrix;
            }
            else
            {
                m_oTransform.Projection = matrix;
            }
        }

        public void SetTexture(int stage, Texture texture)
        {
            m_oaTextures[stage] = texture;
        }

        public void SetSamplerState(int sampler, SamplerStageStates state, int value)
        {
            if (state == SamplerStageStates.MagFilter)
            {
                m_oSamplerState[sampler].MagFilter = (TextureFilter)value;
            }
            else
            {
                m_oSamplerState[sampler].MinFilter = (TextureFilter)value;
            }
        }

        public void SetTextureStageState(int stage, TextureStageStates state, int value)
        {
            TextureStage oStage = m_oTextureState[stage];
            switch (state)
            {
                case TextureStageStates.ColorOperation: oStage.ColorOperation = (TextureOperation)value; break;
                case TextureStageStates.ColorArgument1: oStage.ColorArgument1 = (TextureArgument)value; break;
                case TextureStageStates.ColorArgument2: oStage.ColorArgument2 = (TextureArgument)value; break;
                case TextureStageStates.AlphaOperation: oStage.AlphaOperation = (TextureOperation)value; break;
                default: oStage.AlphaArgument1 = (TextureArgument)value; break;
            }
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            m_oStreamSource = streamData;
        }

        /// <summary>
        /// The stand-in draws no cursor of its own: the window keeps its system cursor.
        /// </summary>
        public void SetCursorProperties(int hotSpotX, int hotSpotY, Surface cursorBitmap)
        {
        }

        public void ShowCursor(bool show)
        {
        }

        #endregion
        #region Drawing

        /// <summary>
        /// The stand-in never loses its device.
        /// </summary>
        public bool CheckCooperativeLevel(out int result)
        {
            result = (int)ResultCode.Success;
            return true;
        }

        /// <summary>
        /// Takes the presentation parameters; a windowed back buffer is the window's client size.
        /// </summary>
        public void Reset(params PresentParameters[] presentationParameters)
        {
            m_oPresentParams = presentationParameters[0];
            if (m_oPresentParams.Windowed)
            {
                m_oPresentParams.BackBufferWidth = m_oRenderWindow.ClientSize.Width;
                m_oPresentParams.BackBufferHeight = m_oRenderWindow.ClientSize.Height;
            }
            else
            {
                // Full screen: the display takes the back buffer's size, so the window covers it.
                Form oForm = m_oRenderWindow.FindForm();
                oForm.FormBorderStyle = FormBorderStyle.None;
                oForm.StartPosition = FormStartPosition.Manual;
                oForm.Location = Point.Empty;
                oForm.ClientSize = new Size(m_oPresentParams.BackBufferWidth, m_oPresentParams.BackBufferHeight);
            }
            if (m_oBackBufferGraphics != null)
            {
                m_oBackBufferGraphics.Dispose();
                m_oBackBuffer.Dispose();
            }
            m_oBackBuffer = new Bitmap(Math.Max(1, m_oPresentParams.BackBufferWidth), Math.Max(1, m_oPresentParams.BackBufferHeight), PixelFormat.Format32bppPArgb);
            m_oBackBufferGraphics = Graphics.FromImage(m_oBackBuffer);
            Viewport = new Viewport();
            Viewport.Width = m_oPresentParams.BackBufferWidth;
            Viewport.Height = m_oPresentParams.BackBufferHeight;
            Viewport.MaxZ = 1;
        }

        /// <summary>
        /// The back buffer the sprites and fonts paint on.
        /// </summary>
        internal Graphics BackBufferGraphics
        {
            get { return m_oBackBufferGraphics; }
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            if ((flags & ClearFlags.Target) != 0)
            {
                m_oBackBufferGraphics.ResetTransform();
                m_oBackBufferGraphics.Clear(color);
            }
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        /// <summary>
        /// Shows the back buffer in the window.
        /// </summary>
        public void Present()
        {
            if (m_oRenderWindow.IsDisposed || !m_oRenderWindow.IsHandleCreated)
            {
                return;
            }
            using (Graphics oWindow = m_oRenderWindow.CreateGraphics())
            {
                oWindow.DrawImageUnscaled(m_oBackBuffer, 0, 0);
            }
        }

        /// <summary>
        /// A point list of the stream's vertices (a position and a colour each) paints one pixel per point,
        /// through the world, view and projection transforms; other 3D primitives are not drawn.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            Array oaVertices = (m_oStreamSource == null) ? null : m_oStreamSource.Locked;
            if (primitiveType != PrimitiveType.PointList || oaVertices == null)
            {
                return;
            }
            System.Reflection.FieldInfo[] oaFields = oaVertices.GetType().GetElementType().GetFields();
            System.Reflection.FieldInfo oPosition = Array.Find(oaFields, o => o.FieldType == typeof(Vector3));
            System.Reflection.FieldInfo oColor = Array.Find(oaFields, o => o.FieldType == typeof(int));
            Matrix oTransform = m_oTransform.World * m_oTransform.View * m_oTransform.Projection;
            for (int i = startVertex - m_oStreamSource.LockedFrom; i < startVertex - m_oStreamSource.LockedFrom + primitiveCount && i < oaVertices.Length; i++)
            {
                object oVertex = oaVertices.GetValue(i);
                Vector3 vAt = Vector3.TransformCoordinate((Vector3)oPosition.GetValue(oVertex), oTransform);
                int nX = (int)((vAt.X + 1) / 2 * Viewport.Width);
                int nY = (int)((1 - vAt.Y) / 2 * Viewport.Height);
                if (nX >= 0 && nY >= 0 && nX < m_oBackBuffer.Width && nY < m_oBackBuffer.Height)
                {
                    m_oBackBuffer.SetPixel(nX, nY, Color.FromArgb((oColor == null) ? -1 : (int)oColor.GetValue(oVertex)));
                }
            }
        }

        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
        {
        }

        #endregion

        /// <summary>
        /// A windowed device follows the window's size unless a DeviceResizing handler cancels it.
        /// </summary>
        private void RenderWindowResize(object sender, EventArgs e)
        {
            CancelEventArgs oArgs = new CancelEventArgs();
            if (DeviceResizing != null)
            {
                DeviceResizing(this, oArgs);
            }
            if (!oArgs.Cancel && m_oPresentParams.Windowed && m_oRenderWindow.ClientSize.Width > 0 && m_oRenderWindow.ClientSize.Height > 0)
            {
                Reset(m_oPresentParams);
            }
        }

        public void Dispose()
        {
            m_oRenderWindow.Resize -= new EventHandler(this.RenderWindowResize);
            if (m_oBackBufferGraphics != null)
            {
                m_oBackBufferGraphics.Dispose();
                m_oBackBuffer.Dispose();
                m_oBackBufferGraphics = null;
            }
        }
    }

    /// <summary>
    /// A saved set of device states. The stand-in's states do not change its painting, so nothing is recorded.
    /// </summary>
    public class StateBlock : IDisposable
    {
        public StateBlock(Device device, StateBlockType type)
        {
        }

        public void Capture()
        {
        }

        public void Apply()
        {
        }

        public void Dispose()
        {
        }
    }

    #endregion
    #region Textures and surfaces

    public struct SurfaceDescription
    {
        public Format Format;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// A texture: the image it was loaded from.
    /// </summary>
    public class Texture
    {
        private Bitmap m_oImage;

        internal Texture(Bitmap oImage)
        {
            m_oImage = oImage;
        }

        internal Bitmap Image
        {
            get { return m_oImage; }
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription oRet = new SurfaceDescription();
            oRet.Format = Format.X8R8G8B8;
            oRet.Width = m_oImage.Width;
            oRet.Height = m_oImage.Height;
            return oRet;
        }
    }

    public class Surface : IDisposable
    {
        private Bitmap m_oImage;

        private Surface(Bitmap oImage)
        {
            m_oImage = oImage;
        }

        public static Surface FromStream(Device device, Stream stream, Pool pool)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return new Surface(new Bitmap(stream));
        }

        public void ReleaseGraphics()
        {
        }

        public void Dispose()
        {
            m_oImage.Dispose();
        }
    }

    /// <summary>
    /// Loads textures from image files and streams. The texture keeps the image's own size.
    /// </summary>
    public sealed class TextureLoader
    {
        private TextureLoader()
        {
        }

        public static Texture FromFile(Device device, string srcFile)
        {
            return FromImage(System.Drawing.Image.FromFile(srcFile), 0);
        }

        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return FromImage(System.Drawing.Image.FromFile(srcFile), colorKey);
        }

        public static Texture FromStream(Device device, Stream stream)
        {
            return FromImage(System.Drawing.Image.FromStream(stream), 0);
        }

        public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return FromImage(System.Drawing.Image.FromStream(stream), colorKey);
        }

        public static Texture FromStream(Device device, Stream stream, int readBytes, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return FromImage(System.Drawing.Image.FromStream(stream), colorKey);
        }

        /// <summary>
        /// Copies the image into a 32-bit ARGB bitmap; pixels equal to a non-zero colour key become transparent black.
        /// </summary>
        private static Texture FromImage(Image oSource, int nColorKey)
        {
            Bitmap oImage = new Bitmap(oSource.Width, oSource.Height, PixelFormat.Format32bppArgb);
            using (Graphics oGraphics = Graphics.FromImage(oImage))
            {
                oGraphics.DrawImage(oSource, new Rectangle(0, 0, oSource.Width, oSource.Height));
            }
            oSource.Dispose();
            if (nColorKey != 0)
            {
                BitmapData oData = oImage.LockBits(new Rectangle(0, 0, oImage.Width, oImage.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                int[] naPixels = new int[oData.Stride / 4 * oImage.Height];
                Marshal.Copy(oData.Scan0, naPixels, 0, naPixels.Length);
                for (int nI = 0; nI < naPixels.Length; nI++)
                {
                    if (naPixels[nI] == nColorKey)
                    {
                        naPixels[nI] = 0;
                    }
                }
                Marshal.Copy(naPixels, 0, oData.Scan0, naPixels.Length);
                oImage.UnlockBits(oData);
            }
            return new Texture(oImage);
        }
    }

    #endregion
    #region Sprite and Font

    /// <summary>
    /// Paints textures on the device's back buffer, through its Transform.
    /// </summary>
    public class Sprite
    {
        private Device m_oDevice;

        public Matrix Transform = Matrix.Identity;

        public Sprite(Device device)
        {
            m_oDevice = device;
        }

        public void Begin(SpriteFlags flags)
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Paints the source rectangle of the texture (all of it when empty) with its corner at position - center,
        /// transformed by Transform, its colour channels multiplied by color.
        /// </summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, int color)
        {
            if (srcRectangle.Width == 0 || srcRectangle.Height == 0)
            {
                srcRectangle = new Rectangle(0, 0, srcTexture.Image.Width, srcTexture.Image.Height);
            }
            // A transform that scales to nothing, or by x/0 as a sprite clipped to nothing does,
            // draws nothing (GDI+ refuses such a matrix).
            float nDeterminant = Transform.M11 * Transform.M22 - Transform.M12 * Transform.M21;
            if (nDeterminant == 0 || float.IsNaN(nDeterminant) || float.IsInfinity(nDeterminant))
            {
                return;
            }
            Graphics oGraphics = m_oDevice.BackBufferGraphics;
            oGraphics.Transform = new System.Drawing.Drawing2D.Matrix(Transform.M11, Transform.M12, Transform.M21, Transform.M22, Transform.M41, Transform.M42);
            // The corner moves in the sprite's own units before the transform, kept fractional: scaled up, a cut-off fraction would move the picture by many pixels.
            oGraphics.TranslateTransform(position.X - center.X, position.Y - center.Y);
            Rectangle oTarget = new Rectangle(0, 0, srcRectangle.Width, srcRectangle.Height);
            Color cColor = Color.FromArgb(color);
            if (cColor.ToArgb() == Color.White.ToArgb())
            {
                oGraphics.DrawImage(srcTexture.Image, oTarget, srcRectangle, GraphicsUnit.Pixel);
            }
            else
            {
                ColorMatrix oColorMatrix = new ColorMatrix();
                oColorMatrix.Matrix00 = cColor.R / 255f;
                oColorMatrix.Matrix11 = cColor.G / 255f;
                oColorMatrix.Matrix22 = cColor.B / 255f;
                oColorMatrix.Matrix33 = cColor.A / 255f;
                using (ImageAttributes oAttributes = new ImageAttributes())
                {
                    oAttributes.SetColorMatrix(oColorMatrix);
                    oGraphics.DrawImage(srcTexture.Image, oTarget, srcRectangle.X, srcRectangle.Y, srcRectangle.Width, srcRectangle.Height, GraphicsUnit.Pixel, oAttributes);
                }
            }
            oGraphics.ResetTransform();
        }
    }

    /// <summary>
    /// A text font that paints on the device's back buffer. A face the machine lacks falls back to its sans serif font.
    /// </summary>
    public class Font
    {
        private Device m_oDevice;
        private System.Drawing.Font m_oFont;

        public Font(Device device, System.Drawing.Font font)
        {
            m_oDevice = device;
            m_oFont = new System.Drawing.Font(FindFamily(font.Name), font.Size, font.Style, font.Unit);
        }

        /// <summary>
        /// height is the character height in pixels; a weight from bold up gives a bold font.
        /// </summary>
        public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
        {
            FontStyle eStyle = FontStyle.Regular;
            if (weight >= FontWeight.Bold)
            {
                eStyle |= FontStyle.Bold;
            }
            if (italic)
            {
                eStyle |= FontStyle.Italic;
            }
            m_oDevice = device;
            m_oFont = new System.Drawing.Font(FindFamily(faceName), Math.Abs(height), eStyle, GraphicsUnit.Pixel);
        }

        private static FontFamily FindFamily(string sName)
        {
            foreach (FontFamily oFamily in FontFamily.Families)
            {
                if (string.Compare(oFamily.Name, sName, true) == 0)
                {
                    return oFamily;
                }
            }
            return FontFamily.GenericSansSerif;
        }

        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            return DrawText(sprite, text, rect, format, color.ToArgb());
        }

        /// <summary>
        /// Paints the text in the rectangle, or from its corner when the rectangle is empty; NoClip lets it run
        /// past the rectangle. Returns the height of the text.
        /// </summary>
        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, int color)
        {
            Graphics oGraphics = m_oDevice.BackBufferGraphics;
            using (StringFormat oFormat = new StringFormat())
            using (SolidBrush oBrush = new SolidBrush(Color.FromArgb(color)))
            {
                // Direct3D breaks no lines unless asked to.
                oFormat.FormatFlags |= StringFormatFlags.NoWrap;
                if ((format & DrawTextFormat.Center) != 0)
                {
                    oFormat.Alignment = StringAlignment.Center;
                }
                if ((format & DrawTextFormat.VerticalCenter) != 0)
                {
                    oFormat.LineAlignment = StringAlignment.Center;
                }
                if ((format & DrawTextFormat.NoClip) != 0)
                {
                    oFormat.FormatFlags |= StringFormatFlags.NoClip;
                }
                if (rect.Width == 0 && rect.Height == 0)
                {
                    oGraphics.DrawString(text, m_oFont, oBrush, rect.X, rect.Y, oFormat);
                }
                else
                {
                    oGraphics.DrawString(text, m_oFont, oBrush, rect, oFormat);
                }
                return (int)Math.Ceiling(oGraphics.MeasureString(text, m_oFont).Height);
            }
        }

        public void OnResetDevice()
        {
        }
    }

    #endregion
    #region Vertex buffers and meshes

    /// <summary>
    /// A vertex buffer: Lock hands out an array of the asked length to fill; nothing is drawn from it.
    /// </summary>
    public class VertexBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
        }

        /// <summary>
        /// The vertices last locked (what DrawPrimitives reads), and the index of their first.
        /// </summary>
        internal Array Locked;
        internal int LockedFrom;

        public Array Lock(int offsetToLockFrom, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            Locked = Array.CreateInstance(typeVertex, ranks);
            LockedFrom = offsetToLockFrom / Marshal.SizeOf(typeVertex);
            return Locked;
        }

        public void Unlock()
        {
        }
    }

    /// <summary>
    /// A mesh: keeps its vertex count; the stand-in builds no geometry and draws none.
    /// </summary>
    public class Mesh
    {
        private int m_nNumberVertices;
        private VertexFormats m_nVertexFormat;
        private VertexBuffer m_oVertexBuffer;

        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            m_nNumberVertices = numVertices;
            m_nVertexFormat = vertexFormat;
            m_oVertexBuffer = new VertexBuffer(null, numVertices, device, Usage.None, vertexFormat, Pool.Managed);
        }

        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            return new Mesh(0, 0, MeshFlags.SystemMemory, VertexFormats.Position | VertexFormats.Normal, device);
        }

        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            return new Mesh(0, 0, MeshFlags.SystemMemory, VertexFormats.Position | VertexFormats.Normal, device);
        }

        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            materials = new ExtendedMaterial[0];
            return new Mesh(0, 0, options, VertexFormats.Position | VertexFormats.Normal, device);
        }

        public static Mesh TextFromFont(Device device, System.Drawing.Font font, string text, float deviation, float extrusion, out GlyphMetricsFloat[] glyphMetrics)
        {
            glyphMetrics = new GlyphMetricsFloat[text.Length];
            return new Mesh(0, 0, MeshFlags.SystemMemory, VertexFormats.Position | VertexFormats.Normal, device);
        }

        public int NumberVertices
        {
            get { return m_nNumberVertices; }
        }

        public VertexFormats VertexFormat
        {
            get { return m_nVertexFormat; }
        }

        public VertexBuffer VertexBuffer
        {
            get { return m_oVertexBuffer; }
        }

        public Array LockVertexBuffer(Type typeVertex, LockFlags flags, params int[] ranks)
        {
            return Array.CreateInstance(typeVertex, ranks);
        }

        public void UnlockVertexBuffer()
        {
        }

        public Array LockIndexBuffer(Type typeIndex, LockFlags flags, params int[] ranks)
        {
            return Array.CreateInstance(typeIndex, ranks);
        }

        public void UnlockIndexBuffer()
        {
        }

        public void GenerateAdjacency(float epsilon, int[] adjacency)
        {
        }

        public void WeldVertices(WeldEpsilonsFlags flags, WeldEpsilons epsilons, int[] adjacencyIn)
        {
        }

        public Mesh Optimize(MeshFlags flags, int[] adjacencyIn)
        {
            return this;
        }

        public void DrawSubset(int attributeID)
        {
        }
    }

    #endregion
}
