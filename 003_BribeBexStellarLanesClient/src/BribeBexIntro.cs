/*
 * Shows a centred intro image on the 2D layer and, once the fade starts, lays a grey image over it
 * with a fade amount that falls from 1 to 0, after which DoneWithIntro turns true and nothing more
 * is drawn. The caller feeds frame time through Advance and draws through Render2DAfterForms; both
 * share the fade flag, fade amount and done flag. The fade starts when elapsed time passes 4 or on
 * any mouse release or key press or release, through the handlers registered on construction.
 */
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.Client
{
    public class BribeBexIntro
    {
        DSGameEngine m_oGameEngine;

        /// <summary>
        /// Set by the timer or by input and never cleared here, so the fade only runs forward.
        /// </summary>
        bool m_bFadeStarted = false;
        public bool DoneWithIntro { get { return m_bDoneWithIntro; } set { m_bDoneWithIntro = value; } }
        bool m_bDoneWithIntro = false;

        double m_nIntroElapsedTime = 0;
        /// <summary>
        /// Passed to the grey overlay draw; once fading it drops by the elapsed time of each
        /// Advance, so the fade lasts one unit of elapsed time.
        /// </summary>
        double m_nFadeAmount = 1;


        private const string m_cBMP_DSSHOOTER = "DS Intro BribeBexr Shooter BMP";
        private const string m_cBMP_DSWALKER = "DS Intro BribeBexr Walker BMP";
        private const string m_cBMP_DSMETAL = "DS Intro Metal BMP";
        private const string m_cBMP_GREY = "DS Intro Grey Fade BMP";
        private const string m_cMESH_HAMMER = "DS Intro Hammer Mesh";
        private const string m_cMESH_DSTEXT = "DS Intro Text Mesh";

        public BribeBexIntro( DSGameEngine oGameEngine )
        {
            m_oGameEngine = oGameEngine;

            m_oGameEngine.DirectInput.RegisterDelegate_MouseUp( new DSInputWrapper.CallbackMouseUp( DIMouseUp ) );
            m_oGameEngine.DirectInput.RegisterDelegate_KeyboardKeyDown( new DSInputWrapper.CallbackKeyboardKeyDown( DIKeyboardKeyDown ) );
            m_oGameEngine.DirectInput.RegisterDelegate_KeyboardKeyUp( new DSInputWrapper.CallbackKeyboardKeyUp( DIKeyboardKeyUp ) );
        }

        public void Advance( double nElapsedTime )
        {
            // The timer stops counting once the intro is done.
            if ( !m_bDoneWithIntro )
                m_nIntroElapsedTime += nElapsedTime;

            if ( m_nIntroElapsedTime > 4 )
                m_bFadeStarted = true;

            if ( m_bFadeStarted )
            {
                // At 0.25 per call: 1, 0.75, 0.5, 0.25, 0 (not yet below 0), then -0.25, which is
                // clamped to 0 and ends the intro on the fifth call.
                m_nFadeAmount -= 1 * nElapsedTime;

                if ( m_nFadeAmount < 0 )
                {
                    m_nFadeAmount = 0;
                    m_bDoneWithIntro = true;
                }
            }
        }

        public void Render3D()
        {

        }

        public void Render2DAfterForms()
        {
            Rectangle oBlendRect = Rectangle.Empty;
            LoadedTexture oImage;
            if ( !m_bDoneWithIntro )
            {
                oImage = DSResourceManager.GetGlobalInstance().GetLoadedTexture(m_cBMP_DSMETAL);
                // Subtracting half the texture size from the screen centre centres the image.
                m_oGameEngine.RenderTexture2D(m_cBMP_DSMETAL, Rectangle.Empty, new Rectangle((int)(m_oGameEngine.ScreenWidth / 2 - oImage.Size.X / 2), (int)(m_oGameEngine.ScreenHeight / 2 - oImage.Size.Y / 2), 0, 0), new Vector2(), 0, 0, false, Color.White.ToArgb());

                if ( m_bFadeStarted )
                {
                    // Covers twice the screen width and height.
                    oBlendRect = new Rectangle( 0, 0, m_oGameEngine.ScreenWidth * 2, m_oGameEngine.ScreenHeight * 2 );

                    m_oGameEngine.RenderTexture2D( m_cBMP_GREY, Rectangle.Empty, oBlendRect, new Vector2(), 0, m_nFadeAmount, false, Color.Black.ToArgb() );
                }
            }
        }

        public void UserHitKey()
        {
            m_bFadeStarted = true;
        }

        #region User Input
        /// <summary>
        /// Each handler ignores its arguments, only starts the fade and returns false.
        /// </summary>
        private bool DIMouseUp( Vector2 vCurPos, long nButton )
        {
            UserHitKey();

            return false;
        }

        private bool DIKeyboardKeyDown( Key oKey, bool[] oState )
        {
            UserHitKey();

            return false;
        }
        private bool DIKeyboardKeyUp( Key oKey, bool[] oState )
        {
            UserHitKey();

            return false;
        }
        #endregion
    }
}
