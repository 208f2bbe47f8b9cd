using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	///<summary>
	/// Key event arguments for the DSInput class.
	///</summary>
	//----------------------------------------------------------------------
	public class DSKeyEventArgs : EventArgs
	{
		/// <summary>
		/// Kept by reference, not copied, so later changes to the caller's array show through
		/// State.
		/// </summary>
		private Key m_oKey;
		private Boolean[] m_oState;

		///<summary>
		/// DSKeyEventArgs constructor.
		///</summary>
		///<param name="oKey">The key informat.</param>
		///<param name="oState">Last 8 key states.</param>
		//------------------------------------------------------------------
		public DSKeyEventArgs( Key oKey, Boolean[] oState ) : base ()
		{
			// Both values are stored as given; null is accepted for either.
			this.m_oKey = oKey;
			this.m_oState = oState;
		}

		///<summary> 
		/// Key.
		///</summary>
		//------------------------------------------------------------------
		public Key Key
		{
			get { return this.m_oKey; }	
		}

		///<summary> 
		/// An array holding the last 8 key states
		/// of the Key.
		///</summary>
		//------------------------------------------------------------------
		public Boolean[] State
		{
			// Returns the same array instance that was passed in, so handlers that write to it
			// change what other handlers see.
			get { return this.m_oState; }	
		}
	}






	///<summary>
	/// MouseMove event arguments for the DSInput class.
	///</summary>
	//----------------------------------------------------------------------
	public class DSMouseMoveEventArgs : EventArgs
	{
		/// <summary>
		/// Position is taken as already converted to control space; this class does no conversion
		/// itself.
		/// </summary>
		private Vector2 m_vMousePosInControlSpace;
		private Boolean[] m_baButtons;

		///<summary>
		/// DSMouseMoveEventArgs constructor.
		///</summary>
		///<param name="vMousePosInControlSpace">
		/// The current mouse position in the control's space.
		/// The mouse position is adjusted from client space to
		/// the control's space for you here.  This means that 
		/// (0.0f,0.0f) will always refer to the top left 
		/// corner of the control.</param>
		///<param name="baButtons">
		/// Mouse button state info.  The 0 and 1 buttons appear to
		/// conform to the left and right mouse buttons.  On my
		/// intelli-mouse, button 2 was the wheel and buttons 3
		/// and 4 were the two side buttons.</param>
		///<seealso cref="GetMousePos"/>
		//------------------------------------------------------------------
		public DSMouseMoveEventArgs( Vector2 vMousePosInControlSpace, Boolean[] baButtons ) : base ()
		{
			// The button array is stored by reference; no length is enforced, so handlers must
			// check its length before indexing.
			this.m_vMousePosInControlSpace = vMousePosInControlSpace;
			this.m_baButtons = baButtons;
		}

		///<summary> 
		/// MousePosInControlSpace.
		///</summary>
		///<seealso cref="GetMousePos"/>
		//------------------------------------------------------------------
		public Vector2 MousePosInControlSpace
		{
			get { return this.m_vMousePosInControlSpace; }	
		}

		///<summary> 
		/// Button state information.
		///</summary>
		//------------------------------------------------------------------
		public Boolean[] Buttons
		{
			get { return this.m_baButtons; }	
		}
	}





	///<summary>
	/// MouseClick event arguments for the DSInput class.
	///</summary>
	//----------------------------------------------------------------------
	public class DSMouseClickEventArgs : EventArgs
	{
		private Vector2 m_vMousePosInControlSpace;
		/// <summary>
		/// Holds a single button code rather than a state array, unlike DSMouseMoveEventArgs.
		/// </summary>
		private Int64 m_nButton;

		///<summary>
		/// DSMouseClickEventArgs constructor.
		///</summary>
		///<param name="vMousePosInControlSpace">
		/// The current mouse position in the control's space.
		/// The mouse position is adjusted from client space to
		/// the control's space for you here.  This means that 
		/// (0.0f,0.0f) will always refer to the top left 
		/// corner of the control.</param>
		///<param name="nButton">
		/// Mouse button state info.  Define in the DSCMouseButton 
		/// enum.</param>
		///<seealso cref="GetMousePos"/>
		///<seealso cref="DSCMouseButton"/>
		//------------------------------------------------------------------
		public DSMouseClickEventArgs( Vector2 vMousePosInControlSpace, Int64 nButton ) : base ()
		{
			// The button code is stored unchecked; any Int64 value passes through.
			this.m_vMousePosInControlSpace = vMousePosInControlSpace;
			this.m_nButton = nButton;
		}

		///<summary> 
		/// MousePosInControlSpace.
		///</summary>
		///<seealso cref="GetMousePos"/>
		//------------------------------------------------------------------
		public Vector2 MousePosInControlSpace
		{
			get { return this.m_vMousePosInControlSpace; }	
		}

		///<summary> 
		/// Button state information.
		///</summary>
		//------------------------------------------------------------------
		public Int64 Buttons
		{
			get { return this.m_nButton; }	
		}
	}





	///<summary>
	/// MouseWheelMove event arguments for the DSInput class.
	///</summary>
	//----------------------------------------------------------------------
	public class DSMouseWheelMoveEventArgs : EventArgs
	{
		/// <summary>
		/// Only the sign carries meaning for callers: positive is forward, negative is backward.
		/// </summary>
		private Int64 m_nDirection;

		///<summary>
		/// DSMouseWheelMoveEventArgs constructor.
		///</summary>
		///<param name="nDirection">
		/// The direction of the wheel move.</param>
		//------------------------------------------------------------------
		public DSMouseWheelMoveEventArgs( Int64 nDirection ) : base ()
		{
			this.m_nDirection = nDirection;
		}

		///<summary> 
		/// The direction of the wheel move.
		///</summary>
		///<value>A number indicating forward or backward wheel motion - positive for forward, negative for backward.</value>
		//------------------------------------------------------------------
		public Int64 Direction
		{
			// Zero is not rejected, so handlers should treat it as no movement.
			get { return this.m_nDirection; }	
		}
	}








	///<summary>
	/// DragDrop event arguments for the DSInput class.
	///</summary>
	//----------------------------------------------------------------------
	public class DSDragEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are plain objects; receivers must cast them to the types the sender used.
		/// </summary>
		private Object m_oDragAndDropSourceControl;
		private Object m_oDragAndDropData;

		///<summary>
		/// DSDragEventArgs constructor.
		///</summary>
		///<param name="oDragAndDropSourceControl">
		/// Control of origin.</param>
		///<param name="oDragAndDropData">
		/// User defined data</param>
		//------------------------------------------------------------------
		public DSDragEventArgs( Object oDragAndDropSourceControl, Object oDragAndDropData ) : base ()
		{
			// Neither argument is checked for null.
			this.m_oDragAndDropSourceControl = oDragAndDropSourceControl;
			this.m_oDragAndDropData = oDragAndDropData;
		}

		///<summary> 
		/// DragAndDropSourceControl.
		///</summary>
		//------------------------------------------------------------------
		public Object DragAndDropSourceControl
		{
			get { return this.m_oDragAndDropSourceControl; }	
		}

		///<summary> 
		/// DragAndDropData.
		///</summary>
		//------------------------------------------------------------------
		public Object DragAndDropData
		{
			get { return this.m_oDragAndDropData; }	
		}
	}
}
