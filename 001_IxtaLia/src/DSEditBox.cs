/*
 * A single-line text box drawn with Direct3D. The text, the selection anchor and the font live in
 * a DSThreadSafeRichTextBox, which creates a real RichTextBox only to measure character positions.
 * The key and mouse handlers move the caret through PlaceCaret and then set or keep
 * SelectionStart. The selection is the span between the caret and that anchor. OnResize splits the
 * bounds into nine rectangles. Render uses them each frame to draw the frame, the selection, the
 * text and a blinking caret. Serialize and DeSerialize add the box's fields after the base fields,
 * in a fixed order.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace IxtaLia
{

	public class DSEditBox : DSBaseControl
	{
		/// <summary>
		/// Indexes into the three nine-entry arrays below. TextLayer is the centre and the other
		/// eight are the border pieces around it; Render draws them in index order from 0 to 8.
		/// </summary>
		public const int TextLayer = 0;
		public const int TopLeftBorder = 1;
		public const int TopBorder = 2;
		public const int TopRightBorder = 3;
		public const int LeftBorder = 4;
		public const int RightBorder = 5;
		public const int LowerLeftBorder = 6;
		public const int LowerBorder = 7;
		public const int LowerRightBorder = 8;

		/// <summary>
		/// The border is the inset from the control bounds to the text layer. The spacing is a
		/// further inset applied only to m_oTextRect, the area used for text, selection and caret.
		/// </summary>
		protected int m_nBorder = 5;
		protected int m_nSpacing = 4;
		/// <summary>
		/// For each layer there is a destination rectangle set by OnResize, a blended tint, and a
		/// source rectangle in the form texture set by the constructor.
		/// </summary>
		protected Rectangle[] m_oaElementRects = new Rectangle[9];
		protected BlendColor[] m_oTextureState = new BlendColor[9];
		protected Rectangle[] m_oTextureRect = new Rectangle[9];

		/// <summary>
		/// Render flips the caret each time m_dAppTime has moved at least this far past
		/// m_dLastBlink.
		/// </summary>
		protected double m_dBlinkTime = 0.53f;
		protected bool m_bIsCaretOn=true;
		/// <summary>
		/// When false, typed characters overwrite the character at the caret instead of being
		/// inserted.
		/// </summary>
		protected bool m_bIsInsertMode = true;
        

		protected BlendColor m_oMainLayer_FontColor;
		protected DrawTextFormat m_oTextFormat;

		protected ColorValue m_oTextColor = new ColorValue(0.06f,0.06f,0.06f,1f);
		protected ColorValue m_oSelectedTextColor = new ColorValue(1f,1f,1f,1f);
		protected ColorValue m_oSelectedBackColor = new ColorValue(0.15f,0.196f,0.36f,1f);
		protected ColorValue m_oCaretColor = ColorValue.FromColor(Color.Black);


		protected DSThreadSafeRichTextBox m_oTextData;


		protected Rectangle m_oTextRect;

		protected double m_dLastBlink;

		/// <summary>
		/// Together with m_oTextData.SelectionStart this defines the selection: the characters
		/// between the smaller and the larger of the two indexes. Equal values mean there is no
		/// selection.
		/// </summary>
		protected int m_nCaretPosition;

		/// <summary>
		/// Index of the first character drawn; Render draws the text from here and measures x
		/// offsets relative to it.
		/// </summary>
		protected int m_nFirstVisible;

		/// <summary>
		/// Set by a mouse press inside the control and cleared by any mouse release; while it is
		/// set, OnMouseMove moves the caret but not the anchor.
		/// </summary>
		protected bool m_bIsMouseDragging;

		/// <summary>
		/// Static, so it is shared by every edit box; while it is true, no edit box draws its
		/// caret.
		/// </summary>
		protected static bool m_bIsHidingCaret;

		public event EventHandler Changed;
		public event EventHandler Enter;
		public event EventHandler Esc;

		public DSEditBox(DSForms oForms,DSForm oForm)
			: base(oForms,oForm)
		{
			ColorValue temp = new ColorValue(this.FontColor.R,this.FontColor.G,this.FontColor.B,this.FontColor.A);

			CreateRTFControl();

			// The nine source rectangles form a 3x3 grid in the form texture: the centre piece at
			// (14,90,227,23), with corners and edges around it, in the order of the index
			// constants.
			m_oTextureState[0].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[0] = new Rectangle(14,90,227,23);

			m_oTextureState[1].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[1] = new Rectangle(8,82,6,8);

			m_oTextureState[2].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[2] = new Rectangle(14,82,227,8);
            
			m_oTextureState[3].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[3] = new Rectangle(241,82,5,8);
			
			m_oTextureState[4].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[4] = new Rectangle(8,90,6,23);

			m_oTextureState[5].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[5] = new Rectangle(241,90,5,23);

			m_oTextureState[6].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[6] = new Rectangle(8,113,6,8);

			m_oTextureState[7].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[7] = new Rectangle(14,113,227,8);

			m_oTextureState[8].Initialize(DSForm.WhiteColorValue);
			m_oTextureRect[8] = new Rectangle(241,113,5,8);
            
            
			// The text colour is the same in the Normal and Focus states, so focus does not change
			// how the text looks.
			m_oMainLayer_FontColor.Initialize(temp);
			m_oMainLayer_FontColor.States[(int)ControlState.Normal] = temp;
			m_oMainLayer_FontColor.States[(int)ControlState.Focus] = temp;
		}

		/// <summary>
		/// Builds a new wrapper with empty text, the anchor at 0 and the control's font. Its size
		/// is not set here, so callers that measure positions must set it afterwards, as
		/// DeSerialize does.
		/// </summary>
		private void CreateRTFControl()
		{
			m_oTextData = new DSThreadSafeRichTextBox();
			m_oTextData.Text = string.Empty;
			m_oTextData.MaxLength = 65535;
			m_oTextData.Font = this.Font;
			m_oTextData.SelectionStart = 0;
		}

		public override string Serialize()
		{
			string sResult = "";

			// The field order here is the index order DeSerialize reads back, starting right after
			// whatever the base class writes.
			sResult = base.Serialize() + m_cSEP +
				m_oTextData.Text + m_cSEP +
				m_nBorder.ToString() + m_cSEP +
				m_nSpacing.ToString() + m_cSEP +
				m_dBlinkTime.ToString() + m_cSEP +
				m_dLastBlink.ToString() + m_cSEP +
				m_bIsCaretOn.ToString() + m_cSEP +
				m_nCaretPosition.ToString() + m_cSEP +
				m_bIsInsertMode.ToString() + m_cSEP +
				m_nFirstVisible.ToString() + m_cSEP +
				m_oTextData.SelectionStart.ToString();

			return sResult;
		}

		public override string DeSerialize(string sRecord)
		{
			string sResult = "";
			string sData;
            
			// The base class consumes its own leading fields and returns the rest of the record,
			// which begins with this box's fields.
			sData = base.DeSerialize(sRecord);

			// Replaces the text holder before the text and selection start are restored below,
			// keeping the control's size.
			CreateRTFControl();
			m_oTextData.Size = new Size((int)Size.X,(int)Size.Y);

			// Indexes follow Serialize: 0 text, 1 border, 2 spacing, 3 blink time, 4 last blink
			// time (not read back), 5 caret on, 6 caret, 7 insert mode, 8 first visible, 9 anchor.
			string [] sParsedData = DSMisc.Split(sData,m_cSEP);

			//sParsedData[0] == Text here

			m_oTextData.Text = sParsedData[0];

			m_nBorder = Convert.ToInt32(sParsedData[1]);
			m_nSpacing = Convert.ToInt32(sParsedData[2]);
			m_dBlinkTime = Convert.ToDouble(sParsedData[3]);

			m_bIsCaretOn = Convert.ToBoolean(sParsedData[5]);
			m_nCaretPosition = Convert.ToInt32(sParsedData[6]);
			m_bIsInsertMode = Convert.ToBoolean(sParsedData[7]);
			m_nFirstVisible = Convert.ToInt32(sParsedData[8]);
			// This must come after the Text assignment, because setting Text resets the wrapper's
			// SelectionStart to 0.
			m_oTextData.SelectionStart = Convert.ToInt32(sParsedData[9]);

			// Rebuilds the layout rectangles from the restored border and spacing.
			OnResize();

			// Everything after index 9 is joined back together with the separator and returned, so
			// a subclass can read its own fields from it.
			for (int i = 10; i < sParsedData.Length; i++)
			{
				sResult += sParsedData[i];

				if (i < (sParsedData.Length-1))
				{
					sResult += m_cSEP;
				}
			}

			return sResult;
		}

		/// <summary>
		/// Moves the caret and recomputes m_nFirstVisible. Any exception is reported through
		/// DSMisc.ShowErrors and not rethrown, so the caret may already have moved when measuring
		/// fails.
		/// </summary>
		protected void PlaceCaret(int pos)
		{
			try
			{
				m_nCaretPosition = pos;

				// Finds the first character whose measured x is not negative. With empty text the
				// loop does not run, so the previous m_nFirstVisible is kept before the clamp
				// below.
				for (int i = 0;i < m_oTextData.Text.Length;i++)
				{
					if (m_oTextData.GetPositionFromCharIndex(i).X >= 0)
					{
						m_nFirstVisible = i;
						break;
					}
				}

				// Keeps the caret from being left of the first drawn character; for example, a
				// first visible of 7 and a caret of 3 give 3.
				if (m_nFirstVisible > m_nCaretPosition)
				{
					m_nFirstVisible = m_nCaretPosition;
				}
			}
			catch(Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}

		}

		public void Clear()
		{
			m_oTextData.Text = string.Empty;
			PlaceCaret(0);
			m_oTextData.SelectionStart = 0;
		}

		/// <summary>
		/// Puts the caret at the end of the text. With selected true the anchor goes to 0, so the
		/// whole text is selected; otherwise the anchor is set to the caret. A null text is treated
		/// as empty.
		/// </summary>
		public void SetText(string text, bool selected)
		{
			if (text == null)
				text = string.Empty;

			m_oTextData.Text = text;
			// Move the caret to the end of the text

			m_oTextData.SelectionStart = text.Length;

			PlaceCaret(text.Length);

			// Set the selection if needed
			m_oTextData.SelectionStart = (selected) ? 0 : m_nCaretPosition;
		}

		/// <summary>
		/// Removes the characters between the caret and the anchor, leaving the caret at the lower
		/// end. With no selection it removes nothing.
		/// </summary>
		protected void DeleteSelectionText()
		{
			int iFirst = Math.Min(m_nCaretPosition,m_oTextData.SelectionStart);
			int iLast = Math.Max(m_nCaretPosition,m_oTextData.SelectionStart);


			PlaceCaret(iFirst);
			m_oTextData.Text = m_oTextData.Text.Remove(iFirst,(iLast-iFirst));
			// Replacing Text reset the anchor to 0, so it is moved back to the caret, which
			// collapses the selection.
			m_oTextData.SelectionStart = m_nCaretPosition;
		}

		/// <summary>
		/// Example: at (10,20) with size 100x30, border 5 and spacing 4, the text layer is
		/// (15,25,90,20) and the top-left corner piece is (10,20,5,5). After the spacing inset,
		/// m_oTextRect becomes (19,29,82,12).
		/// </summary>
		public override void OnResize()
		{
			Rectangle oRect = new Rectangle(Location.X,Location.Y,(int)Size.X,(int)Size.Y);

			m_oTextRect = oRect;

			m_oTextRect.Inflate(-m_nBorder,-m_nBorder);

			m_oaElementRects [TextLayer] = m_oTextRect;
			m_oaElementRects[TopLeftBorder] = new Rectangle(oRect.Left,oRect.Top,m_oTextRect.Left-oRect.Left,m_oTextRect.Top-oRect.Top);
			m_oaElementRects[TopBorder] = new Rectangle(m_oTextRect.Left,oRect.Top,m_oTextRect.Width,m_oTextRect.Top-oRect.Top);
			m_oaElementRects[TopRightBorder] = new Rectangle(m_oTextRect.Right,oRect.Top,oRect.Right-m_oTextRect.Right,m_oTextRect.Top-oRect.Top);
			m_oaElementRects[LeftBorder] = new Rectangle(oRect.Left,m_oTextRect.Top,m_oTextRect.Left-oRect.Left,m_oTextRect.Height);
			m_oaElementRects[RightBorder] = new Rectangle(m_oTextRect.Right,m_oTextRect.Top,oRect.Right-m_oTextRect.Right,m_oTextRect.Height);
			m_oaElementRects[LowerLeftBorder] = new Rectangle(oRect.Left,m_oTextRect.Bottom,m_oTextRect.Left-oRect.Left,oRect.Bottom-m_oTextRect.Bottom);
			m_oaElementRects[LowerBorder] = new Rectangle(m_oTextRect.Left,m_oTextRect.Bottom,m_oTextRect.Width,oRect.Bottom-m_oTextRect.Bottom);
			m_oaElementRects[LowerRightBorder] = new Rectangle(m_oTextRect.Right,m_oTextRect.Bottom,oRect.Right-m_oTextRect.Right,oRect.Bottom-m_oTextRect.Bottom);

			// Only m_oTextRect is inset again; the TextLayer element keeps the border-only
			// rectangle for drawing the background.
			m_oTextRect.Inflate(-m_nSpacing,-m_nSpacing);
		}

		/// <summary>
		/// Copies only the selected span; with no selection the clipboard is left unchanged.
		/// </summary>
		protected void CopyToClipboard()
		{
			if (m_nCaretPosition != m_oTextData.SelectionStart)
			{

				int iFirst = Math.Min(m_nCaretPosition,m_oTextData.SelectionStart);
				int iLast = Math.Max(m_nCaretPosition, m_oTextData.SelectionStart);

				Clipboard.SetDataObject(m_oTextData.Text.Substring(iFirst, (iLast - iFirst)));
			}
		}

		/// <summary>
		/// Inserts clipboard text at the caret and moves both the caret and the anchor past it. It
		/// does not remove a selection itself; the key handler calls DeleteSelectionText first.
		/// </summary>
		protected void PasteFromClipboard()
		{
			IDataObject d = Clipboard.GetDataObject();

			if (d.GetDataPresent(DataFormats.StringFormat))
			{
				string sBuffer = d.GetData(DataFormats.StringFormat) as string;

				//Clear return chars
				int ichar = sBuffer.IndexOf("\n");

				if (ichar > 0)
				{
					sBuffer = sBuffer.Substring(0,(ichar-1));
				}

				m_oTextData.Text = m_oTextData.Text.Insert(m_nCaretPosition,sBuffer);
				m_nCaretPosition += sBuffer.Length;
				m_oTextData.SelectionStart = m_nCaretPosition;

				
			}
		}

		/// <summary>
		/// Shows the caret now and restarts its blink interval, so the caret stays visible right
		/// after any edit or move.
		/// </summary>
		protected void ResetCaretBlink()
		{
			m_bIsCaretOn = true;
			m_dLastBlink = m_dAppTime;
		}

		public override void OnFocusIn()
		{
			base.OnFocusIn ();

			ResetCaretBlink();
		}

		/// <summary>
		/// Handles one key press while the box is enabled and visible. Holding Shift keeps the
		/// anchor so that caret moves extend the selection. Each edit raises Changed. The return
		/// value reports whether the key was consumed; the Insert/paste and copy branches leave it
		/// false.
		/// </summary>
		public override bool OnKeyDown(Key oKey,bool[] oState)
		{
			bool bHandled = false;
			bool bAllowToAddText = false;
			string sChar = "";

			if (Enabled && Visible)
			{
				//Home
				if ((oKey == Key.End) || (oKey == Key.Home) ||
					(!m_oForms.DSInputWrapper.NumLockToggled && ((oKey == Key.NumPad1) || (oKey == Key.NumPad7))))
				{
					if (((oKey == Key.End) || (oKey == Key.NumPad1)))
					{
						PlaceCaret(m_oTextData.Text.Length);
					}
					else
					{
						PlaceCaret(0);
					}

					// If shift is not down, update selection
					// start along with caret.
					if ((!oState[(int)Key.LeftShift] && 
						!oState[(int)Key.RightShift]))
					{
						m_oTextData.SelectionStart = m_nCaretPosition;
					}


					ResetCaretBlink();

					bHandled = true;
				}
				else if ((oKey == Key.Insert) || ((oKey == (Key.V) && ((oState[(int)Key.LeftControl]) || oState[(int)Key.RightControl]))))
				{
					// Toggle caret insert mode

					// SHIFT + Insert or CTRL + V
					if ((oKey == (Key.V)) || ((oKey == Key.Insert) && 
						((oState[(int)Key.LeftShift]) || (oState[(int)Key.RightShift]))))
					{
						DeleteSelectionText();
                        PasteFromClipboard();

						this.RaiseChangedEvent(this,true);
					}
					else
					{
						m_bIsInsertMode = !m_bIsInsertMode;
					}
				}
				else if ((oKey == (Key.C)) && ((oState[(int)Key.LeftControl]) || oState[(int)Key.RightControl]))
				{
					// Copy the text to the clipboard
					CopyToClipboard();
				}
				else if (((oKey == (Key.X)) && ((oState[(int)Key.LeftControl]) || oState[(int)Key.RightControl])) ||
					((oKey == (Key.Delete)) && ((oState[(int)Key.LeftShift]) || oState[(int)Key.RightShift])))
				{
					// Copy the text to the clipboard
					CopyToClipboard();

					// Delete the text
					DeleteSelectionText();

					this.RaiseChangedEvent(this,true);
				}
				else if (((oKey == Key.Delete) || ((oKey == Key.Decimal) && 
					!m_oForms.DSInputWrapper.NumLockToggled)))
				{
					// Check if there is a text selection
					if (m_nCaretPosition != m_oTextData.SelectionStart)
					{
						DeleteSelectionText();

						this.RaiseChangedEvent(this,true);
					}
					else
					{
						// Deleting one character
						if (m_nCaretPosition < m_oTextData.Text.Length)
						{
							m_oTextData.Text = m_oTextData.Text.Remove(m_nCaretPosition,1);

							this.RaiseChangedEvent(this,true);

						}

						m_oTextData.SelectionStart = m_nCaretPosition;
					}

					ResetCaretBlink();
					bHandled = true;
				}
				else if (((oKey == Key.Left) || ((oKey == Key.NumPad4) && 
					!m_oForms.DSInputWrapper.NumLockToggled)))
				{
					// While Ctrl is held the caret does not move, but without Shift the selection
					// still collapses onto the caret.
					if ((!oState[(int)Key.LeftControl] && !oState[(int)Key.RightControl]))
					{
						if (m_nCaretPosition > 0)
							PlaceCaret(m_nCaretPosition-1);
					}

					if ((!oState[(int)Key.LeftShift] && !oState[(int)Key.RightShift]))
					{
						m_oTextData.SelectionStart = m_nCaretPosition;
					}

					ResetCaretBlink();
					bHandled = true;
				}
				else if (((oKey == Key.Right) || ((oKey == Key.NumPad6) && 
					!m_oForms.DSInputWrapper.NumLockToggled)))
				{
					if ((!oState[(int)Key.LeftControl] && !oState[(int)Key.RightControl]))
					{
						if (m_nCaretPosition < m_oTextData.Text.Length)
							PlaceCaret(m_nCaretPosition+1);
					}

					if ((!oState[(int)Key.LeftShift] && !oState[(int)Key.RightShift]))
					{
						m_oTextData.SelectionStart = m_nCaretPosition;
					}

					ResetCaretBlink();
					bHandled = true;
				}
				else if ((oKey == (Key.Up) || (oKey == (Key.Down))))
				{
					bHandled = true;
				}
				else
				{
					switch(oKey)
					{
						case Key.LeftControl:
							break;
						case Key.RightControl:
							break;
						// Backspace removes the selection, or else the character before the caret,
						// then moves the caret back by one.
						case Key.Back:
							if (m_nCaretPosition != m_oTextData.SelectionStart)
							{
								DeleteSelectionText();

								this.RaiseChangedEvent(this,true);
							}
							else
							{
								if (m_nCaretPosition > 0)
								{
									m_oTextData.Text = m_oTextData.Text.Remove(m_nCaretPosition-1,1);
									PlaceCaret(m_nCaretPosition-1);
									m_oTextData.SelectionStart = m_nCaretPosition;

									this.RaiseChangedEvent(this,true);
								}
							}

							ResetCaretBlink();
							bHandled = true;
							break;
						case Key.Return:
						case Key.NumPadEnter:
							this.RaiseEnterEvent(this,true);
							bHandled = true;
							break;
						case Key.Escape: // Escape
							this.RaiseEscEvent(this,true);
							bHandled = true;
							break;
						// Ctrl+A puts the anchor at 0 and the caret at the end, which selects
						// everything. Without Ctrl, A is typed like any other character in the
						// default case.
						case Key.A:
							if (oState[(int)Key.LeftControl] || oState[(int)Key.RightControl])
							{
								// Select All
								m_oTextData.SelectionStart = 0;
								PlaceCaret(m_oTextData.Text.Length);
							}
							else
							{
								// KeyToChar returns an empty string for keys that produce no
								// character; those keys fall through with nothing changed and
								// bHandled left false.
								sChar = DSMisc.KeyToChar(oKey,oState,m_oForms.DSInputWrapper.CapsLockToggled,m_oForms.DSInputWrapper.NumLockToggled);

								if ((sChar.Length > 0) && (m_nCaretPosition != m_oTextData.SelectionStart))
								{
									DeleteSelectionText();
								}

								// Overwrite applies only when the caret is before the end; at the
								// end the character is inserted even in overwrite mode.
								if (!m_bIsInsertMode && sChar.Length > 0 && m_nCaretPosition < m_oTextData.Text.Length)
								{
									char [] cArray = m_oTextData.Text.ToCharArray();
									cArray[m_nCaretPosition] = Convert.ToChar(sChar);
									m_oTextData.Text = new string(cArray);
									bAllowToAddText = true;
								}
								else if (sChar.Length >0)
								{
									bAllowToAddText = true;
									m_oTextData.Text = m_oTextData.Text.Insert(m_nCaretPosition,sChar);
								}     
						
								if (bAllowToAddText)
								{
									// The caret advances one position and the anchor follows, so
									// no selection remains after typing.
									PlaceCaret(m_nCaretPosition+1);
									m_oTextData.SelectionStart = m_nCaretPosition;
									ResetCaretBlink();

									this.RaiseChangedEvent(this,true);

									bHandled = true;
								}

							}
							break;
						default:
							sChar = DSMisc.KeyToChar(oKey,oState,m_oForms.DSInputWrapper.CapsLockToggled,m_oForms.DSInputWrapper.NumLockToggled);

							if ((sChar.Length > 0) && (m_nCaretPosition != m_oTextData.SelectionStart))
							{
								DeleteSelectionText();
							}

							if (!m_bIsInsertMode && sChar.Length > 0 && m_nCaretPosition < m_oTextData.Text.Length)
							{
								char [] cArray = m_oTextData.Text.ToCharArray();
								cArray[m_nCaretPosition] = Convert.ToChar(sChar);
								m_oTextData.Text = new string(cArray);
								bAllowToAddText = true;
							}
							else if (sChar.Length >0)
							{
								bAllowToAddText = true;
								m_oTextData.Text = m_oTextData.Text.Insert(m_nCaretPosition,sChar);
							}     
						
							if (bAllowToAddText)
							{
								PlaceCaret(m_nCaretPosition+1);
								m_oTextData.SelectionStart = m_nCaretPosition;
								ResetCaretBlink();

								this.RaiseChangedEvent(this,true);

								bHandled = true;
							}

							break;
					}
				}

				// The key-down event is raised for every key while the box is enabled and visible,
				// whether or not it was handled above.
				RaiseKeyDownEvent(this,oKey,oState);
			}
			

			return bHandled;
		}

		public override bool OnKeyUp(Key oKey, bool[] oState)
		{

			bool bHandled = false;

			// Key releases count as handled only while this box holds focus on its form.
			bHandled = (m_oForm.ControlWithFocus == this);

			return bHandled;
		}

		/// <summary>
		/// While a drag is active, moves only the caret, so the selection grows from the anchor set
		/// on mouse down. It always returns false.
		/// </summary>
		public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			bool bHandled = false;

			if (Enabled && Visible && m_bIsMouseDragging)
			{
				// Determine the character corresponding to the coordinates.
				Point oTextPoint = new Point((int)vMousePosInControlSpace.X,(int)vMousePosInControlSpace.Y);

				// Converts the pointer x into the measuring box's coordinates by removing the
				// offset of the text area from the control's location.
				oTextPoint.X -= (m_oTextRect.Left-Location.X);
				// Y is fixed inside the first line, so only the horizontal position picks the
				// character.
				oTextPoint.Y = 1;
				
				int iCharIndex = m_oTextData.GetCharIndexFromPosition(oTextPoint);

				Point oLocation = m_oTextData.GetPositionFromCharIndex(m_oTextData.Text.Length+1);

				// A pointer beyond the measured end of the text puts the caret after the hit
				// character, if such a position exists.
				if ((oTextPoint.X > oLocation.X) && ((iCharIndex+1) <= m_oTextData.Text.Length))
				{
					PlaceCaret(iCharIndex+1);
				}
				else
				{
					PlaceCaret(iCharIndex);
				}
			}

			return bHandled;
		}

		public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;

			// Any release ends dragging, whatever the button or position.
			m_bIsMouseDragging = false;

			return bHandled;
		}


		/// <summary>
		/// A press inside the control starts a drag, places the caret at the nearest character and
		/// collapses the selection onto it.
		/// </summary>
		public override bool OnMouseDown(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;

			if (Enabled && Visible)
			{
				// Determine the character corresponding to the coordinates.
				Point oTextPoint = new Point((int)vMousePosInControlSpace.X,(int)vMousePosInControlSpace.Y);

				oTextPoint.X -= (m_oTextRect.Left-Location.X);
				oTextPoint.Y -= (m_oTextRect.Top-Location.Y);

				// ContainsPoint is given the pointer in form coordinates, that is, the
				// control-space position plus Location.
				if (ContainsPoint(new Point((int)(vMousePosInControlSpace.X+Location.X),(int)(vMousePosInControlSpace.Y+Location.Y))))
				{

					m_bIsMouseDragging = true;

					// Y is forced to the text area's top offset less one (8 with the default
					// border 5 and spacing 4), so the hit test looks at the single line.
					oTextPoint.Y = (m_oTextRect.Top-Location.Y-1);

					int iCharIndex = m_oTextData.GetCharIndexFromPosition(oTextPoint);

					Point oLocation = m_oTextData.GetPositionFromCharIndex(iCharIndex);


					// A click right of the hit character's left edge places the caret after it,
					// unless the character is the last position in the text.
					if ((oTextPoint.X > oLocation.X) && (iCharIndex < m_oTextData.Text.Length))
					{
						PlaceCaret(iCharIndex+1);
					}
					else
					{
						PlaceCaret(iCharIndex);
					}

					m_oTextData.SelectionStart = m_nCaretPosition;
					ResetCaretBlink();
				}
			}

			return bHandled;
		}


		/// <summary>
		/// Draws, in order: the nine frame layers, the selection background, the visible text, the
		/// selected text in its own colour, and then the caret when blink and focus allow it.
		/// </summary>
		public override void Render()
		{
			string sTextBuffer="";

			if (!Visible) return;

			// Render the control graphics

			base.Render ();
            
			for (int iLayer = 0;iLayer<= LowerRightBorder;iLayer++)
			{
				// Blend current color
				m_oTextureState[iLayer].Blend(ControlState.Normal, m_dElapsedTime);

				m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, m_oaElementRects[iLayer],
					m_oTextureState[iLayer].Current.ToArgb(), 
					m_oTextureRect[iLayer]);
			}


			// Positions are measured in the box's text space. Subtracting iFirstX lines up the
			// first visible character with the left edge of m_oTextRect.
			int iFirstX = m_oTextData.GetPositionFromCharIndex(m_nFirstVisible).X;
			int iCaretX = m_oTextData.GetPositionFromCharIndex(m_nCaretPosition).X;
			int iSelectionX;

			//Fix for end caret flash
			if (m_nCaretPosition != m_oTextData.SelectionStart)
			{
				iSelectionX = m_oTextData.GetPositionFromCharIndex(m_oTextData.SelectionStart).X;
			}
			else
			{
				iSelectionX = iCaretX;
			}

			// Render the selection rectangle
			Rectangle oSelection = Rectangle.Empty;

            
			
			if (m_nCaretPosition != m_oTextData.SelectionStart)
			{

				int x1 = iCaretX;
				int x2 = iSelectionX;

				if (x1 > x2)
				{
					int iTemp = x1;

					x1 = x2;
					x2 = iTemp;
				}

				// Example: caret x 40, anchor x 16, iFirstX 0 and text left 19 give a selection
				// from x 35 to 59, clipped to the text area.
				oSelection = Rectangle.FromLTRB(x1,m_oTextRect.Top,x2,m_oTextRect.Bottom);
				oSelection.Offset(m_oTextRect.Left-iFirstX,0);
				oSelection.Intersect(m_oTextRect);

				m_oForm.RenderRect2D(oSelection,m_oSelectedBackColor.ToArgb());
			}


			m_oMainLayer_FontColor.Current = m_oTextColor;

			sTextBuffer = m_oTextData.Text;
			// Text before m_nFirstVisible is not drawn.
			sTextBuffer = sTextBuffer.Substring(m_nFirstVisible);
    
			// Render the text
			m_oForm.RenderText(Font,sTextBuffer,m_oTextRect,m_oMainLayer_FontColor,m_oTextFormat);


			// Render the selected text
			if (m_nCaretPosition != m_oTextData.SelectionStart)
			{
				// The selected span is clamped so that it starts no earlier than the first visible
				// character.
				int iFirst = Math.Max(m_nFirstVisible, Math.Min(m_oTextData.SelectionStart, m_nCaretPosition));
				int nNum = Math.Max(m_oTextData.SelectionStart, m_nCaretPosition) - iFirst;

				m_oMainLayer_FontColor.Current = m_oSelectedTextColor;

				sTextBuffer = m_oTextData.Text;
				// If the start is at or past the end of the text, the substring is skipped and the
				// full text buffer is drawn into the selection rectangle.
				if (iFirst < sTextBuffer.Length)
				{
					sTextBuffer = sTextBuffer.Substring(iFirst,nNum);
				}

				m_oForm.RenderText(Font,sTextBuffer,oSelection,m_oMainLayer_FontColor,m_oTextFormat);
			}


			// Blink the caret
			if (m_dAppTime-m_dLastBlink >= m_dBlinkTime)
			{
				m_bIsCaretOn = !m_bIsCaretOn;
				m_dLastBlink = m_dAppTime;

			}


			// Render the caret if this control has focus and it is visible
			if ((m_oForms.FormWithFocus == m_oForm) && 
				(m_oForm.ControlWithFocus == this) &&
				m_bIsCaretOn &&
				!m_bIsHidingCaret &&
				this.Enabled)
			{
				// In insert mode, the caret is a vertical line
				// in overwrite mode, it is a thicker vertical line

				Rectangle oCaret = m_oTextRect;
				oCaret.Width = 2;

				// The caret sits one pixel left of the caret character's measured x, shifted by
				// the same first-visible offset as the text.
				oCaret.Location = new Point((oCaret.Left-iFirstX+iCaretX-1),oCaret.Top);

				if (!m_bIsInsertMode)
				{
					oCaret.Width = 4;
				}

				Rectangle oOffSet = oCaret;

				// The caret is drawn through DSGraphicsWrapper instead of m_oForm, so it is moved
				// by the form's location here.
				oOffSet.Offset(Form.Location.X,Form.Location.Y);

				this.DSGraphicsWrapper.RenderTexture2D("System_NoTexture",new Rectangle(0,0,1,1),oOffSet,new Vector2(0,0),0,0,false,Color.Black.ToArgb());
			}
		}

		/// <summary>
		/// Changing the spacing or the border rebuilds the layout at once through OnResize.
		/// </summary>
		public int SetSpacing
		{
			set 
			{
				m_nSpacing = value;
				OnResize();
			}
		}

		public int SetBorderWidth
		{
			set 
			{
				m_nBorder = value;
				OnResize();
			}
		}

		public ColorValue SetTextColor 
		{
			set
			{
				// This goes through FontColor so that the state colours Render uses are updated
				// too.
				this.FontColor = Color.FromArgb(value.ToArgb());
			}
		}

		public ColorValue SetSelectedTextColor
		{
			set{m_oSelectedTextColor = value;}
		}

		public ColorValue SetSelectedBackColor
		{
			set{m_oSelectedBackColor = value;}
		}


		public ColorValue SetCaretColor
		{
			set{m_oCaretColor = value;}
		}
        


		protected void RaiseChangedEvent(DSEditBox sender,bool wasTriggeredByUser)
		{
			// Every call in this class passes true, so handlers always run when they are attached.
			if (!wasTriggeredByUser)
				return;

			if (Changed != null)
			{
				Changed(sender,EventArgs.Empty);
			}

		}

		protected void RaiseEnterEvent(DSEditBox sender,bool wasTriggeredByUser)
		{
			if (!wasTriggeredByUser)
				return;

			if (Enter != null)
			{
				Enter(sender,EventArgs.Empty);
			}
		}

		protected void RaiseEscEvent(DSEditBox sender,bool wasTriggeredByUser)
		{
			if (!wasTriggeredByUser)
				return;

			if (Esc != null)
			{
				Esc(sender,EventArgs.Empty);
			}
		}

		public string Text
		{
			get{return m_oTextData.Text;}
			// Assigning Text puts the caret at the end with no selection.
			set{SetText(value,false);}
		}

		public string GetCopyText
		{
			get{return m_oTextData.Text.Clone() as string;}
		}

		public override Vector2 Size 
		{
			set
			{
				// Keeps the measuring box the same size as the control, so position queries match
				// the drawn layout.
				m_oTextData.Size = new Size((int)value.X,(int)value.Y);
				base.Size = value;
			}

			get
			{
				return base.Size;
			}
		}

		public override Color FontColor 
		{
			set
			{
				base.FontColor = value;

				// Keeps m_oTextColor, which Render copies into Current, and both state colours in
				// step with the new font colour.
				ColorValue temp = new ColorValue(this.FontColor.R,this.FontColor.G,this.FontColor.B,this.FontColor.A);
				m_oTextColor = temp;
				m_oMainLayer_FontColor.States[(int)ControlState.Normal] = temp;
				m_oMainLayer_FontColor.States[(int)ControlState.Focus] = temp;
			}

			get
			{
				return base.FontColor;
			}
		}
	}

	/// <summary>
	/// Stores the text, font, anchor and max length as plain fields. A WinForms RichTextBox is used
	/// only for position queries and Size, and it is refreshed with the current text and font on
	/// each access. Setting Text resets the anchor to 0.
	/// </summary>
	public class DSThreadSafeRichTextBox
	{
		private string m_sText="";
		private System.Drawing.Font m_oFont = null;
		private int m_nSelectionStart = 0;
		private int m_nMaxLen = 0;


		private RichTextBox m_oRichTextBox;

		public DSThreadSafeRichTextBox()
		{
		}

		/// <summary>
		/// On any exception this reports the error and returns Point.Empty.
		/// </summary>
		public Point GetPositionFromCharIndex(int nPos)
		{
			Point pResult = Point.Empty;
			Vector2 vTem = Vector2.Empty;

			try
			{
				pResult = GetRichTextBox().GetPositionFromCharIndex(nPos);

			}
			catch(Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}

			return pResult;
		}

		/// <summary>
		/// On any exception this reports the error and returns index 0.
		/// </summary>
		public int GetCharIndexFromPosition(Point pPoint)
		{
			int iResult = 0;
			Vector2 vTem = Vector2.Empty;

			try
			{
				iResult = GetRichTextBox().GetCharIndexFromPosition(pPoint);

			}
			catch(Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}

			return iResult;
		}

		/// <summary>
		/// Creates the RichTextBox on first use. If it is accessed from a thread that needs Invoke,
		/// it is replaced by a new one with the same size. Font and text are then copied in, so
		/// every measurement reflects the stored state.
		/// </summary>
		private RichTextBox GetRichTextBox()
		{
			if (m_oRichTextBox == null)
			{
				m_oRichTextBox = new RichTextBox();
			}
			else
			{
				if (m_oRichTextBox.InvokeRequired)
				{

					Size szTemp = m_oRichTextBox.Size;
					m_oRichTextBox = new RichTextBox();
					m_oRichTextBox.Size = szTemp;
				}
			}

			if (m_oFont != null)
			{
				m_oRichTextBox.Font = m_oFont;
			}

			m_oRichTextBox.Text = m_sText;

			return m_oRichTextBox;
		}

		public string Text
		{
			get{return m_sText;}
			// Setting the text moves the anchor back to 0, so callers set SelectionStart again
			// after changing the text.
			set{m_sText = value;m_nSelectionStart = 0;}
		}

		public int MaxLength
		{
			get{return m_nMaxLen;}
			set{m_nMaxLen = value;}
		}

		public int SelectionStart
		{
			get{return m_nSelectionStart;}
			set{m_nSelectionStart = value;}
		}

		public Size Size
		{
			get{return GetRichTextBox().Size;}
			set{GetRichTextBox().Size = value;}
		}

		public System.Drawing.Font Font
		{
			get{return m_oFont;}
			set{m_oFont = value;}
		}
	}

}
