/*
 * Replays queued input events for the game engine, giving the Forms object the first chance at
 * each one. Each event is taken from the inherited Events list and sent by its type to the
 * matching Forms handler. Only when that handler returns false is it passed on through the
 * matching Execute method to the wrapped base handler. Forms must be set before events are
 * processed.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{
	public class DSGameEngineInput : DSInputBuffered
	{
		private DSForms m_oForms;

		public DSGameEngineInput() {}
		/// <summary>
		/// Only sets the inherited debug settings; Forms still has to be assigned before
		/// ProccessBufferedEvents is called, or that call shows an error and processes nothing.
		/// </summary>
		public DSGameEngineInput(string sDebugPath,bool bDebugMode) { DebugPath=sDebugPath; DebugMode=bDebugMode; }
		/// <summary>
		/// Replaces the base replay: a Forms handler returning true consumes the event. Any failure
		/// is caught and given to DSMisc.ShowErrors instead of being rethrown, so the caller sees
		/// no exception and events not yet reached stay queued for the next call.
		/// </summary>
		public override void ProccessBufferedEvents()
		{
			BufferedInputEvent oCurEvent=null;
			try {
				if(m_oForms == null)
					throw new Exception("GameEngineInput does not have a 'Forms' instance to process for.");

				// Events are removed under the lock that AddEvent uses, as in the base replay. Device
				// errors stored by Error are not checked.
				while(Events.Count > 0) {
					lock(Events) {
						oCurEvent=Events[0] as BufferedInputEvent;
						Events.RemoveAt(0);
					}

					// An event whose type matches none of these branches is dropped, since it has
					// already been removed from the list.
					if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseWheelMove) {
						if(m_oForms.OnMouseWheelMove((long)oCurEvent.oVariables[0]) == false) {
							ExecuteMouseWheelMove((long)oCurEvent.oVariables[0]);
						}
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseMoved) {
						// oVariables holds position, mouse state and button array at indexes 0 to
						// 2, in the order MouseMoved stored them.
						if(m_oForms.OnMouseMove((Vector2)oCurEvent.oVariables[0],(MouseState)oCurEvent.oVariables[1],(bool[])oCurEvent.oVariables[2]) == false) {
							ExecuteMouseMoved((Vector2)oCurEvent.oVariables[0],(MouseState)oCurEvent.oVariables[1],(bool[])oCurEvent.oVariables[2]);
						}
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseUp) {
						if(m_oForms.OnMouseUp((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]) == false) {
							ExecuteMouseUp((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]);
						}
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumMouseDown) {
						if(m_oForms.OnMouseDown((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]) == false) {
							ExecuteMouseDown((Vector2)oCurEvent.oVariables[0],(long)oCurEvent.oVariables[1]);
						}
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyDown) {
						if(m_oForms.OnKeyDown((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]) == false) {
							ExecuteKeyboardKeyDown((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]);
						}
					} else if(oCurEvent.nEvent == BufferedInputEventTypes.enumKeyboardKeyUp) {
						if(m_oForms.OnKeyUp((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]) == false) {
							ExecuteKeyboardKeyUp((Key)oCurEvent.oVariables[0],(bool[])oCurEvent.oVariables[1]);
						}
					}
				}
			} catch(Exception e) { DSMisc.ShowErrors(e); }
		}

		#region Properties
		//gets/sets the forms object
		//the forms object gets each event first
		public DSForms Forms
		{
			get { return m_oForms; }
			set { m_oForms=value; }
		}
		#endregion
	}
}
