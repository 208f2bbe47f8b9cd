/*
 * Records input events as they arrive so they can be handled later in one pass. Each overridden
 * handler packs its arguments into a BufferedInputEvent, appends it to m_oEvents under a lock and
 * returns false. ProccessBufferedEvents later drains the list in arrival order and hands each
 * event to the DSInputWrapper handler. Errors reported through Error are merged into a stored
 * exception, which the replay rethrows once it has handled an event. The Execute methods let a
 * subclass send one event straight to the base handlers, skipping the queue.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	/// <summary>
	/// A wrapper around the main input object.
	/// On top of wrapping the InputObject, it also
	/// buffers the incoming input events so they can be processed later.
	/// </summary>
	public class DSInputBuffered : DSInputWrapper
	{

		//private variable that stores the last directInput error thrown(if any)
		private Exception m_oDirectInputError=null;
		/// <summary>
		/// Queue of BufferedInputEvent objects shared by the recording handlers and the replay;
		/// every add and removal in this class and in DSGameEngineInput locks on this list.
		/// </summary>
		private System.Collections.ArrayList m_oEvents=new System.Collections.ArrayList();

		//Public Constructors
		public DSInputBuffered() {}
		/// <summary>Process the logged events.</summary>
		public virtual void ProccessBufferedEvents()
		{
			BufferedInputEvent oCurEvent=null;
			Exception oError=null;
			try {
				// The count is read here without the lock, so it is only a hint that work may
				// remain.
				while(m_oEvents.Count > 0) {
					lock(m_oEvents) {
						// Checked again inside the lock because the list may have been emptied
						// between the loop test and taking the lock; breaking then ends the pass
						// instead of reading index 0 of an empty list.
						if(m_oEvents.Count > 0) {
							oCurEvent=m_oEvents[0] as BufferedInputEvent;
							m_oEvents.RemoveAt(0);
						} else break;
					}

					if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseWheelMove) {
						base.MouseWheelMove((long)oCurEvent.oVariables[0]);
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseMoved) {
						base.MouseMoved((Vector2)oCurEvent.oVariables[0],(MouseState)oCurEvent.oVariables[1],(bool[])oCurEvent.oVariables[2]);
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseUp) {
						base.MouseUp((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]);
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseDown) {
						base.MouseDown((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]);
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyDown) {
						base.KeyboardKeyDown((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]);
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyUp) {
						base.KeyboardKeyUp((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]);
					}
					// A stored device error stops the replay after the current event. It is taken
					// and cleared, so it is raised only once, then rethrown wrapped, leaving any
					// events still queued for the next call.
					if(m_oDirectInputError != null) {
						lock(m_oDirectInputError) {
							oError=m_oDirectInputError;
							m_oDirectInputError=null;
						}
						if(oError != null)
							throw new Exception("DirectInput Threw an error",oError);
					}
				}
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ProccessBufferedEvents Failed.",e); }
		}

		/// <summary>
		/// Records the wheel direction instead of acting on it; the base handler runs only when the
		/// event is replayed. It always returns false once the event is queued.
		/// </summary>
		public override bool MouseWheelMove(long nDirection)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumMouseWheelMove);
				oNewEvent.oVariables[0]=nDirection;
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.MouseWheelMove Failed.",e); }
			return false;
		}
		public override bool MouseMoved(Vector2 vCurPos,MouseState oMouseStateData,bool[] baButtons)
		{
			BufferedInputEvent oNewEvent=null;
			try  {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumMouseMoved);
				// Unlike the keyboard handlers, the button array reference is queued exactly as
				// passed, so changes the caller makes to that array before replay are seen by the
				// replayed event.
				oNewEvent.oVariables[0]=vCurPos;
				oNewEvent.oVariables[1]=oMouseStateData;
				oNewEvent.oVariables[2]=baButtons;
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.MouseMoved Failed.",e); }
			return false;
		}
		public override bool MouseUp(Vector2 vCurPos,long nButton)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumMouseUp);
				oNewEvent.oVariables[0]=vCurPos;
				oNewEvent.oVariables[1]=nButton;
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.MouseUp Failed.",e); }
			return false;
		}
		public override bool MouseDown(Vector2 vCurPos,long nButton)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumMouseDown);
				oNewEvent.oVariables[0]=vCurPos;
				oNewEvent.oVariables[1]=nButton;
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.MouseDown Failed.",e); }
			return false;
		}
		public override bool KeyboardKeyDown(Key oKey,bool[] oState)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumKeyboardKeyDown);
				oNewEvent.oVariables[0]=oKey;
				// The key state array goes through CopyKeyboardState before it is queued, rather
				// than being stored as passed in the way MouseMoved stores its button array.
				oNewEvent.oVariables[1]=CopyKeyboardState(oState);
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.KeyboardKeyDown Failed.",e); }
			return false;
		}
		public override bool KeyboardKeyUp(Key oKey,bool[] oState)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=GetNewEvent(BufferedInputEventTypes.enumKeyboardKeyUp);
				oNewEvent.oVariables[0]=oKey;
				oNewEvent.oVariables[1]=CopyKeyboardState(oState);
				AddEvent(oNewEvent);
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.KeyboardKeyUp Failed.",e); }
			return false;
		}

		//Execute* methods pass a buffered event straight on to the base handlers
		public void ExecuteMouseWheelMove(long nDirection)
		{ try { base.MouseWheelMove(nDirection); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteMouseWheelMove Failed.",e); } }
		public void ExecuteMouseMoved(Vector2 vCurPos,MouseState oMouseStateData,bool[] baButtons)
		{ try { base.MouseMoved(vCurPos,oMouseStateData,baButtons); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteMouseMoved Failed.",e); } }
		public void ExecuteMouseUp(Vector2 vCurPos,long nButton)
		{ try { base.MouseUp(vCurPos,nButton); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteMouseUp Failed.",e); } }
		public void ExecuteMouseDown(Vector2 vCurPos,long nButton)
		{ try { base.MouseDown(vCurPos,nButton); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteMouseDown Failed.",e); } }
		public void ExecuteKeyboardKeyDown(Key oKey,bool[] oState)
		{ try { base.KeyboardKeyDown(oKey,oState); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteKeyboardKeyDown Failed.",e); } }
		public void ExecuteKeyboardKeyUp(Key oKey,bool[] oState)
		{ try { base.KeyboardKeyUp(oKey,oState); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.ExecuteKeyboardKeyUp Failed.",e); } }

		#region Private Methods

		/// <summary>
		/// Every event gets three slots, the most any handler fills. MouseMoved uses all three,
		/// mouse up, down and the keyboard handlers use two, and the wheel uses one, so unused
		/// slots stay null.
		/// </summary>
		private BufferedInputEvent GetNewEvent(BufferedInputEventTypes eType)
		{
			BufferedInputEvent oNewEvent=null;
			try {
				oNewEvent=new BufferedInputEvent();
				oNewEvent.nEvent=eType;
				oNewEvent.oVariables=new object[3];
			} catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.GetNewEvent Failed.",e); }
			return oNewEvent;
		}
		/// <summary>
		/// Appends at the end while ProccessBufferedEvents removes from the front, so replay order
		/// matches arrival order.
		/// </summary>
		private void AddEvent(BufferedInputEvent oNewEvent)
		{ lock(m_oEvents) { m_oEvents.Add(oNewEvent); } }

		#endregion
		#region Overridden methods

		/// <summary>
		/// Does not pass the error on to the caller. It combines the new error with any not yet
		/// replayed through DSMisc.MergeErrors, and ProccessBufferedEvents raises the result after
		/// the next event it handles.
		/// </summary>
		public override void Error(Exception oError)
		{ try { m_oDirectInputError=DSMisc.MergeErrors(oError,m_oDirectInputError); } catch(Exception e) { throw new Exception("IxtaLia.InputBuffered.Error Failed.",e); } }

		#endregion
		#region Properties
		/// <summary>[PROPERTY] Returns a pointer to the event list(arraylist).</summary>
		public System.Collections.ArrayList Events { get { return m_oEvents; } }
		#endregion
	}
}
