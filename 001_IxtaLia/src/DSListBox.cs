/*
 * Draws a scrollable list of text items on a form and turns keyboard, mouse-wheel and mouse-drag
 * input into a single or multiple selection. OnResize works out the selection and text rectangles
 * and the scrollbar's place and page size, and Render uses them to draw the visible items,
 * starting at the scrollbar's track position. The list of items, m_nSelectedIndex and
 * m_nSelectedStarted are shared by the input handlers, Render and the item methods. Each change to
 * the list resets the scrollbar's track range, so that scrolling covers every item. Serialize and
 * DeSerialize pass a SEP-separated record through the base control and the scrollbar before
 * handling this control's own fields.
 */
using System;
using System.Drawing;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace IxtaLia
{

	/// <summary>
	/// List box control that owns an embedded vertical scrollbar and forwards to it rendering,
	/// frame updates, layout, the graphics wrapper and the form.
	/// </summary>
	public class DSListBox : DSBaseControl
	{
		// Layers
		public const int m_cMainLayer = 0;
		/// <summary>
		/// Layer indexes: the main layer is the box background and its normal text; the selection
		/// layer is the highlight strip behind a selected item.
		/// </summary>
		public const int m_cSelectionLayer = 1;

		// Textures
		protected Rectangle m_oMainLayer_TextureRect;
		/// <summary>
		/// Source rectangle in the form texture for the box background, with the text format used
		/// for items that are not selected.
		/// </summary>
		protected DrawTextFormat m_oTextFormat;

		/// <summary>
		/// Source rectangle in the form texture for the highlight strip, with the text format used
		/// for selected items.
		/// </summary>
		protected Rectangle m_oSelectionLayer_TextureRect;
		protected DrawTextFormat textSelectionFormat;

		// Events
		public event EventHandler ContentsChanged;
		public event EventHandler DoubleClick;
		public event EventHandler Selection;

		// Colors
		protected BlendColor m_oMainLayer_TextureState = new BlendColor();
		/// <summary>
		/// Blend colors per layer; Render blends each of them toward the Normal state every frame.
		/// </summary>
		protected BlendColor m_oMainLayer_FontColor = new BlendColor();
		protected BlendColor m_oSelectionLayer_TextureState = new BlendColor();
		protected BlendColor m_oSelectionLayer_FontColor = new BlendColor();

		// Variables
		protected int m_nScrollWidth = 16; // Scroll bar width
		/// <summary>
		/// Both border and margin are subtracted in OnResize: border on all four sides, margin only
		/// on the left and right of the text.
		/// </summary>
		protected int m_nBorder = 6;	// Border of inner element
		protected int m_nMargin = 5;	// Margin of text elemnt
		/// <summary>
		/// Set by OnResize; m_oTextRect is m_oSelectionRect narrowed by the margin, and items are
		/// drawn and hit-tested inside it.
		/// </summary>
		protected Rectangle m_oTextRect;
		protected Rectangle m_oSelectionRect;


		protected DSVertScrollBar m_oScrollbarControl;
		/// <summary>
		/// Row height in pixels, taken from the global font size in Render; hit testing divides by
		/// it, so it stays 0 until Render has drawn a non-empty list.
		/// </summary>
		protected int m_nTextHeight;
		/// <summary>
		/// -1 means no item is selected. In multiselection mode, during a drag this is the item
		/// under the mouse, while m_nSelectedStarted is the row where the drag began.
		/// </summary>
		protected int m_nSelectedIndex = -1;
		protected int m_nSelectedStarted;
		/// <summary>
		/// Set the first time Render draws a non-empty list; FrameMove only updates the scrollbar
		/// after that.
		/// </summary>
		private bool m_bIsScrollBarInit;
		protected bool m_bIsDragging;
		protected ListBoxStyle m_oStyle;

		/// <summary>
		/// Holds ListBoxItem entries in display order; changed items are written back into it by
		/// index.
		/// </summary>
		protected ArrayList m_oaItemList;

		#region Deisgner
		/// <summary>
		/// Both layers start as white textures, and their font colors start in the Normal and
		/// Hidden states from the base control's FontColor.
		/// </summary>
		public DSListBox(DSForms oForms, DSForm oForm)
			: base(oForms, oForm)
		{
			m_oScrollbarControl = new DSVertScrollBar(m_oForms, m_oForm);
			m_oaItemList = new ArrayList();

			// Set up some default blend colors
			m_oMainLayer_TextureState.Initialize(DSForm.WhiteColorValue);
			m_oMainLayer_TextureRect = new Rectangle(13, 124, 228, 141);

			ColorValue oCV = new ColorValue((int)base.FontColor.R, (int)base.FontColor.G,
				(int)base.FontColor.B, (int)base.FontColor.A);

			m_oMainLayer_FontColor.Initialize(oCV);

			m_oSelectionLayer_TextureState.Initialize(DSForm.WhiteColorValue);
			m_oSelectionLayer_TextureRect = new Rectangle(17, 269, 224, 18);
			m_oSelectionLayer_FontColor.Initialize(oCV);

			// Set up default font colors
			m_oMainLayer_FontColor.States[(int)ControlState.Normal] = oCV;
			m_oSelectionLayer_FontColor.States[(int)ControlState.Normal] = oCV;
			m_oMainLayer_FontColor.States[(int)ControlState.Hidden] = oCV;
			m_oSelectionLayer_FontColor.States[(int)ControlState.Hidden] = oCV;
		}
		#endregion

		#region Serialize/Deserialize
		/// <summary>
		/// Fields follow the base record and the scrollbar record: scrollbar init flag, scroll
		/// width, border, margin, text height, selected index, selection start, then the style
		/// word.
		/// </summary>
		public override string Serialize()
		{
			string sRet = "";

			sRet = base.Serialize() + m_cSEP +
				m_oScrollbarControl.Serialize() + m_cSEP +
				m_bIsScrollBarInit.ToString() + m_cSEP +
				m_nScrollWidth.ToString() + m_cSEP +
				m_nBorder.ToString() + m_cSEP +
				m_nMargin.ToString() + m_cSEP +
				m_nTextHeight.ToString() + m_cSEP +
				m_nSelectedIndex.ToString() + m_cSEP +
				m_nSelectedStarted.ToString() + m_cSEP;

			if (m_oStyle == ListBoxStyle.Multiselection)
			{
				sRet += "Multiselection";
			}
			else
			{
				sRet += "SingleSelection";
			}

			return sRet;
		}

		/// <summary>
		/// Each stage removes its own fields from the front of the record and returns the rest. Of
		/// this control's fields, only positions 0 to 4 and the style at position 7 are read into
		/// fields. Anything from position 8 onward is joined back with SEP and returned to the
		/// caller.
		/// </summary>
		public override string DeSerialize(string sRecord)
		{
			string sRet = "";
			string sRemainingRecord = "";
			string[] astrProperties;

			sRemainingRecord = base.DeSerialize(sRecord);
			sRemainingRecord = m_oScrollbarControl.DeSerialize(sRemainingRecord);

			astrProperties = DSMisc.Split(sRemainingRecord, m_cSEP);

			m_bIsScrollBarInit = Convert.ToBoolean(astrProperties[0]);
			m_nScrollWidth = Convert.ToInt32(astrProperties[1]);
			m_nBorder = Convert.ToInt32(astrProperties[2]);
			m_nMargin = Convert.ToInt32(astrProperties[3]);
			m_nTextHeight = Convert.ToInt32(astrProperties[4]);

			if (astrProperties[7] == "Multiselection")
			{
				m_oStyle = ListBoxStyle.Multiselection;
			}
			else
			{
				m_oStyle = ListBoxStyle.SingleSelection;
			}

			for (int i = 8; i < astrProperties.Length; i++)
			{
				sRet += astrProperties[i];
				if (i < astrProperties.Length - 1)
				{
					sRet += m_cSEP;
				}
			}

			return sRet;
		}
		#endregion

		public override void Render()
		{
			if (!Visible) return;

			// Get location of the list box
			Point p = this.Location;

			// The control's whole area on screen, used as the destination for the background
			// texture.
			Rectangle childLoc = new Rectangle(p.X, this.Location.Y,
				(int)this.Size.X, (int)this.Size.Y);			

			// Background texture
			base.Render();

			// Alternate textures
			m_oMainLayer_TextureState.Blend(ControlState.Normal, m_dElapsedTime);
			m_oMainLayer_FontColor.Blend(ControlState.Normal, m_dElapsedTime);
			m_oSelectionLayer_TextureState.Blend(ControlState.Normal, m_dElapsedTime);
			m_oSelectionLayer_FontColor.Blend(ControlState.Normal, m_dElapsedTime);

			m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, childLoc, 
				m_oMainLayer_TextureState.Current.ToArgb(),
				m_oMainLayer_TextureRect);

			if (m_oaItemList.Count > 0)
			{
				Rectangle itemTextLoc = m_oTextRect;
				Rectangle itemSelectionLoc = m_oSelectionRect;

				// Row height comes from the global font size and not from this control's Font.
				int textHeight = (int)DSResourceManager.GetGlobalInstance().
					GetFontSize().Y;
				itemTextLoc.Height = textHeight;

				m_nTextHeight = itemTextLoc.Height;

				if (!m_bIsScrollBarInit)
				{
					if (m_nTextHeight > 0)
					{
						// Rows that fit in the text area; for example, an 88-pixel area with
						// 16-pixel rows gives a page size of 5.
						m_oScrollbarControl.PageSize = m_oTextRect.Height / m_nTextHeight;
					}
					else 
					{
						m_oScrollbarControl.PageSize = m_oTextRect.Height;
					}

					m_bIsScrollBarInit = true;
				}
				itemTextLoc.Width = m_oTextRect.Width;

				// Draws from the first scrolled-to item downward and stops at the first row whose
				// bottom would go below the text area.
				for (int i = m_oScrollbarControl.TrackPosition; i < m_oaItemList.Count; i++)
				{
					if (itemTextLoc.Bottom > m_oTextRect.Bottom)
					{
						break;
					}

					ListBoxItem listBoxItem = (ListBoxItem)m_oaItemList[i];

					bool bCurrentItemSelected = false;

					if (m_nSelectedIndex == i && m_oStyle == ListBoxStyle.SingleSelection)
					{
						bCurrentItemSelected = true;
					}
					else if (m_oStyle == ListBoxStyle.Multiselection)
					{
						// While dragging, rows from the drag start (not counting it) up to the row
						// under the mouse show the start row's selected state before it is applied
						// on mouse-up. For example, with start 2 and mouse at 5, rows 3, 4 and 5
						// copy row 2's state.
						if (m_bIsDragging &&
							((i >= m_nSelectedIndex && i < m_nSelectedStarted) ||
							(i <= m_nSelectedIndex && i > m_nSelectedStarted)))
						{
							ListBoxItem ssel = 
								(ListBoxItem) m_oaItemList[m_nSelectedStarted];

							bCurrentItemSelected = ssel.IsItemSelected;
						}
						else
						{
							bCurrentItemSelected = listBoxItem.IsItemSelected;
						}
					}

					if (bCurrentItemSelected)
					{
						// The highlight keeps the selection rectangle's left edge and width but
						// moves to this row's top and height.
						itemSelectionLoc.Location = new Point(
							itemSelectionLoc.Left,
							itemTextLoc.Top);
						itemSelectionLoc.Height = itemTextLoc.Height;

						m_oForm.RenderTexture2D(m_cFORMTEXTUREKEY, 
							itemSelectionLoc, 
							m_oSelectionLayer_TextureState.Current.ToArgb(),
							m_oSelectionLayer_TextureRect);

						m_oForm.RenderText(this.Font, listBoxItem.ItemText, 
							itemTextLoc, 
							m_oSelectionLayer_FontColor,
							textSelectionFormat);
					} 
					else
					{
						m_oForm.RenderText(this.Font, listBoxItem.ItemText, 
							itemTextLoc, 
							m_oMainLayer_FontColor,
							m_oTextFormat);
					}

					// Moves down one row height for the next item.
					itemTextLoc.Offset(0, m_nTextHeight);
				}
			}

			m_oScrollbarControl.Render();
		}

		/// <summary>
		/// Any exception from the base or scrollbar update is passed to DSMisc.ShowErrors and not
		/// rethrown.
		/// </summary>
		public override void FrameMove(double dElapsedTime, double dAppTime)
		{
			try
			{
				base.FrameMove(dElapsedTime, dAppTime);

				if (m_bIsScrollBarInit)
				{
					m_oScrollbarControl.FrameMove(dElapsedTime, dAppTime);
				}
			}
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}
		}

		/// <summary>
		/// Example: a 200x100 box at (10,20) with a scroll width of 16, border 6 and margin 5 gives
		/// a selection rectangle of (16,26,172,88) and a text rectangle of (21,26,162,88).
		/// </summary>
		public override void OnResize()
		{
			// Location of the list box
			Point p = this.Location;

			Rectangle childLoc = new Rectangle(p.X, this.Location.Y,
				(int)this.Size.X, (int)this.Size.Y);

			m_oSelectionRect = childLoc;
			m_oSelectionRect.Width -= m_nScrollWidth;
			m_oSelectionRect.Inflate(-m_nBorder, -m_nBorder);

			m_oTextRect = m_oSelectionRect;
			m_oTextRect.Inflate(-m_nMargin, 0);

			// Update the scrollbar's dimension
			m_oScrollbarControl.Location = new Point(childLoc.Right - m_nScrollWidth,
				childLoc.Top);

			// Page size is recomputed from the text height and the font height on every resize;
			// the scrollbar is then moved so the selected item is in view.
			m_oScrollbarControl.Size = new Vector2(m_nScrollWidth, m_vSize.Y);
			m_oScrollbarControl.PageSize = m_oTextRect.Height / 
				(int)DSResourceManager.GetGlobalInstance().GetFontSize().Y;

			m_oScrollbarControl.ShowItem(m_nSelectedIndex);
		}

		public override void OnInitialize()
		{
			m_oScrollbarControl.OnInitialize();
		}

		/// <summary>
		/// Handles only Up, Down, Page Down (Next), Page Up (Prior), Home and End, and returns
		/// false in every case.
		/// </summary>
		public override bool OnKeyDown(Microsoft.DirectX.DirectInput.Key oKey, bool[] oState)
		{
			bool bHandled = false;

			// Handle only the navigation keys
			if (this.Enabled && this.Visible)
			{
				switch (oKey)
				{
					case (Key.Up):
					case (Key.Down):
					case (Key.Next):
					case (Key.Prior):
					case (Key.Home):
					case (Key.End):
						{
							if (m_oaItemList.Count == 0)
							{
								return bHandled;
							}
							int oldSelected = m_nSelectedIndex;

							// Initialize memebers accordingly
							if (oKey == Key.Up)
							{
								m_nSelectedIndex--;
							}

							if (oKey == Key.Down)
							{
								m_nSelectedIndex++;
							}

							if (oKey == Key.Next)
							{
								// A page step moves one row less than a page, so with a page size
								// of 8 the index moves from 2 to 9 before it is clamped.
								m_nSelectedIndex += (m_oScrollbarControl.PageSize - 1);
							}

							if (oKey == Key.Prior)
							{
								m_nSelectedIndex -= (m_oScrollbarControl.PageSize - 1);
							}

							if (oKey == Key.Home)
							{
								m_nSelectedIndex = 0;
							}

							if (oKey == Key.End)
							{
								m_nSelectedIndex = m_oaItemList.Count - 1;
							}

							// Clamped into 0 to Count-1, so Up with nothing selected (-1) lands on
							// item 0.
							if (m_nSelectedIndex < 0)
							{
								m_nSelectedIndex = 0;
							}

							if (m_nSelectedIndex >= m_oaItemList.Count)
							{
								m_nSelectedIndex = m_oaItemList.Count - 1;
							}

							if (oldSelected != m_nSelectedIndex)
							{
								// In multiselection mode, keyboard movement clears every other
								// item and selects only the new one.
								if (m_oStyle == ListBoxStyle.Multiselection)
								{
									// Clear all the selection
									for (int i = 0; i < m_oaItemList.Count; i++)
									{
										ListBoxItem item = (ListBoxItem)m_oaItemList[i];
										item.IsItemSelected = false;
										m_oaItemList[i] = item;
									}

									ListBoxItem selItem = (ListBoxItem)m_oaItemList[m_nSelectedIndex];
									selItem.IsItemSelected = true;
									m_oaItemList[m_nSelectedIndex] = selItem;

									// Updated selection start
									m_nSelectedStarted = m_nSelectedIndex;
								} 
								else
								{
									// Updated selection start
									m_nSelectedStarted = m_nSelectedIndex;
								}

								m_oScrollbarControl.ShowItem(m_nSelectedIndex);

								// Raise selection event
								RaiseSelectionEvent(this, true);
							}
						}
						break;
				}
			}

			return bHandled;
		}

		/// <summary>
		/// Only the sign of the wheel delta is used: the list scrolls one line per call, opposite
		/// to the sign. The return value is always false.
		/// </summary>
		public override bool OnMouseWheelMove(long nDirection)
		{
			bool bHandled = false;

			if (this.Enabled && this.Visible)
			{
				int scrollLinesToMove = nDirection < 0 ? -1 : 1;
				
				m_oScrollbarControl.Scroll(-scrollLinesToMove);
			}

			return bHandled;
		}
		public override bool OnMouseDown(Microsoft.DirectX.Vector2 vMousePosInControlSpace, long nButton)
		{
			Vector2  vScrollPos = new Vector2(0,0);
			bool bHandled = false;

			if (this.Enabled && this.Visible)
			{
				if (m_oaItemList.Count > 0 && 
					vMousePosInControlSpace.X >= 0 &&
					vMousePosInControlSpace.X <= m_vSize.X &&
					vMousePosInControlSpace.Y >= 0 &&
					vMousePosInControlSpace.Y <= m_vSize.Y)
				{
					// Clicks left of this limit are taken as item clicks; other clicks fall
					// through to the scrollbar.
					if (vMousePosInControlSpace.X <
						m_oScrollbarControl.Location.X - this.Location.X - 
						m_oScrollbarControl.Size.X)
					{
						int nClicked = 0;
						if (m_nTextHeight > 0)
						{
							// Converts the y position to a row. For example, with the text area 6
							// pixels below the control's top, 16-pixel rows and track position 3,
							// y = 40 gives 3 + (34 / 16) = 5.
							nClicked = m_oScrollbarControl.TrackPosition +
								((int)(vMousePosInControlSpace.Y - 
								(m_oTextRect.Y - m_vPos.Y))) /
								m_nTextHeight;
						}
						else
						{
							nClicked = -1;
						}
		
						// Only rows that exist and are in the visible page start a drag; a valid
						// click sets both the selected index and the drag start to that row.
						if (nClicked >= m_oScrollbarControl.TrackPosition &&
							nClicked < m_oaItemList.Count &&
							nClicked < m_oScrollbarControl.TrackPosition +
							m_oScrollbarControl.PageSize)
						{
							m_bIsDragging = true;
							m_nSelectedIndex = nClicked;
							m_nSelectedStarted = nClicked;

							RaiseSelectionEvent(this, true);
						}

						// Item-area clicks return here and are never forwarded to the scrollbar.
						return bHandled;
					}
				}

				// Converts the point from list-box space into scrollbar space before passing it
				// on.
				vScrollPos = new Vector2(
					vMousePosInControlSpace.X + this.Location.X - m_oScrollbarControl.Location.X,
					vMousePosInControlSpace.Y + this.Location.Y - m_oScrollbarControl.Location.Y);

				bHandled = m_oScrollbarControl.OnMouseDown(vScrollPos, nButton);
			}

			return bHandled;
		}

		public override bool OnMouseUp(Vector2 vMousePosInControlSpace, long nButton)
		{
			bool bHandled = false;

			if (this.Enabled && this.Visible)
			{
				m_bIsDragging = false;

				if (m_nSelectedIndex != -1 && m_oaItemList.Count > 0)
				{
					// Applies the start row's selected state to every row strictly between the
					// start and the end, then to the end row. Rows 2 to 5 update rows 3, 4 and 5.
					int nEnd = Math.Max(m_nSelectedStarted, m_nSelectedIndex);

					for (int i = Math.Min(m_nSelectedStarted, m_nSelectedIndex) + 1; i < nEnd; i++)
					{
						ListBoxItem xItem = (ListBoxItem) m_oaItemList[i];
						xItem.IsItemSelected = ((ListBoxItem) m_oaItemList[m_nSelectedStarted]).IsItemSelected;
						m_oaItemList[i] = xItem;
					}

					ListBoxItem eItem = (ListBoxItem)m_oaItemList[m_nSelectedIndex];
					eItem.IsItemSelected = ((ListBoxItem)m_oaItemList[m_nSelectedStarted]).IsItemSelected;
					m_oaItemList[m_nSelectedIndex] = eItem;

					// The selection event is raised only if the drag ended on a different row from
					// where it began.
					if (m_nSelectedIndex != m_nSelectedStarted)
					{
						RaiseSelectionEvent(this, true);
					}
				}
			}

			return bHandled;
		}

		public override bool OnMouseMove(Vector2 vMousePosInControlSpace, bool[] baButtons)
		{
			bool bHandled = false;

			if (this.Enabled && this.Visible && m_bIsDragging)
			{
				int nItem = -1;
				if (m_nTextHeight > 0)
				{
					// Same row calculation as OnMouseDown; it stays -1 if no row height is known
					// yet.
					nItem = m_oScrollbarControl.TrackPosition +
						((int)(vMousePosInControlSpace.Y -
						(m_oTextRect.Y - m_vPos.Y))) /
						m_nTextHeight;
				}

				if (nItem >= m_oScrollbarControl.TrackPosition &&
					nItem < m_oaItemList.Count &&
					nItem < m_oScrollbarControl.TrackPosition +
					m_oScrollbarControl.PageSize)
				{
					m_nSelectedIndex = nItem;
					RaiseSelectionEvent(this, true);
				}
				else if (nItem < m_oScrollbarControl.TrackPosition)
				{
					m_oScrollbarControl.Scroll(-1);
					m_nSelectedIndex = m_oScrollbarControl.TrackPosition;
					RaiseSelectionEvent(this, true);
				}

				else if (nItem >= m_oScrollbarControl.TrackPosition +
					m_oScrollbarControl.PageSize)
				{
					m_oScrollbarControl.Scroll(1);
					m_nSelectedIndex = Math.Min(m_oaItemList.Count - 1, 
						m_oScrollbarControl.TrackPosition + 
						m_oScrollbarControl.PageSize - 1);
					RaiseSelectionEvent(this, true);
				}
			}

			return bHandled;
		}

		/// <summary>
		/// Returns the new item's index. A null or empty text throws ArgumentNullException. The
		/// scroll range is reset to the new count.
		/// </summary>
		public int AddItem(string text, object data)
		{
			int listIndex = -1;

			if (text == null || text.Length==0)
			{
				throw new ArgumentNullException("text", 
					"You must pass in a valid item name when adding a new item.");
			}

			ListBoxItem newListBoxItem = new ListBoxItem();

			newListBoxItem.ItemText = text;
			newListBoxItem.ItemData = data;
			newListBoxItem.IsItemSelected = false;

			listIndex = m_oaItemList.Add(newListBoxItem);
			m_oScrollbarControl.SetTrackRange(0, m_oaItemList.Count);

			return listIndex;
		}

		/// <summary>
		/// Same validation as AddItem. The item is inserted at index with ArrayList.Insert, and the
		/// selection index is not moved.
		/// </summary>
		public void InsertItem(int index, string text, object data)
		{
			if (text == null || text.Length==0)
			{
				throw new ArgumentNullException("text", 
					"You must pass in a valid item name when adding a new item.");
			}

			ListBoxItem newListBoxItem = new ListBoxItem();

			newListBoxItem.ItemText = text;
			newListBoxItem.ItemData = data;
			newListBoxItem.IsItemSelected = false;

			m_oaItemList.Insert(index, newListBoxItem);
			m_oScrollbarControl.SetTrackRange(0, m_oaItemList.Count);
		}

		public void RemoveAt(int index)
		{
			m_oaItemList.RemoveAt(index);
			m_oScrollbarControl.SetTrackRange(0, m_oaItemList.Count);
			// Removing an item above the selection moves the selected index up by one, so it still
			// points at the same item.
			if (index < m_nSelectedIndex)
			{
				m_nSelectedIndex--;
			}
			// Keeps the selection and its start inside the list. Removing the last item leaves them at -1.
			if (m_nSelectedIndex >= m_oaItemList.Count)
			{
				m_nSelectedIndex = m_oaItemList.Count - 1;
			}
			if (m_nSelectedStarted >= m_oaItemList.Count)
			{
				m_nSelectedStarted = m_oaItemList.Count - 1;
			}

			// The selection event is raised after every removal, even when the selection did not
			// change.
			RaiseSelectionEvent(this, true);
		}

		/// <summary>
		/// Removes only the first item whose text equals sValue; if none match, nothing happens.
		/// </summary>
		public void Remove(string sValue)
		{
			int itemIndex = GetItemIndex(sValue);

			if (itemIndex > -1)
			{
				RemoveAt(itemIndex);
			}
		}

		/// <summary>
		/// Linear search for the first item whose text matches; returns -1 if there is none.
		/// </summary>
		private int GetItemIndex(string sValue)
		{
			ListBoxItem item;
			int itemIndex = -1;

			for (int i = 0; i < m_oaItemList.Count; i++)
			{
				item = (ListBoxItem)m_oaItemList[i];
				if (item.ItemText == sValue)
				{
					itemIndex = i;

					break;
				}
			}

			return itemIndex;
		}

		/// <summary>
		/// Linear search comparing each item's data object with Equals; returns the first match or
		/// -1.
		/// </summary>
		private int GetItemIndex(object oValue)
		{
			ListBoxItem item;
			int itemIndex = -1;

			for (int i = 0; i < m_oaItemList.Count; i++)
			{
				item = (ListBoxItem)m_oaItemList[i];
				if (item.ItemData.Equals(oValue))
				{
					itemIndex = i;

					break;
				}
			}

			return itemIndex;
		}

		public void Clear()
		{
			m_oaItemList.Clear();
			// The range is reset to (0,1) here, not to the empty count; the selection is cleared
			// but the drag start is left unchanged.
			m_oScrollbarControl.SetTrackRange(0, 1);
			m_nSelectedIndex = -1;
		}

		public int GetSelectedIndex()
		{
			return GetSelectedIndex(-1);
		}

		/// <summary>
		/// In multiselection mode, call it first with -1 and then with each returned index to go
		/// through all selected items until it returns -1. In single selection mode the argument
		/// only matters when it is below -1; otherwise the current selected index is returned.
		/// </summary>
		public int GetSelectedIndex(int previousSelected)
		{
			if (previousSelected < -1)
			{
				return -1;
			}

			if (m_oStyle == ListBoxStyle.Multiselection)
			{
				// Find the next selected index.
				for (int i = previousSelected + 1; i < m_oaItemList.Count; i++)
				{
					if (((ListBoxItem)m_oaItemList[i]).IsItemSelected)
					{
						return i;
					}
				}
				return -1;
			}
			else
			{
				return m_nSelectedIndex;
			}
		}

		public ListBoxItem GetByIndex(int nIndex)
		{
			return (ListBoxItem)m_oaItemList[nIndex];
		}

		/// <summary>
		/// When nothing is selected the index is -1, and the ArrayList indexer then throws, so
		/// callers check the selection first.
		/// </summary>
		public ListBoxItem GetSelectedItem(int previousSelected)
		{
			return (ListBoxItem)m_oaItemList[GetSelectedIndex(previousSelected)];
		}
        
		public ListBoxItem GetSelectedItem()
		{
			return GetSelectedItem(-1);
		}

		/// <summary>
		/// Changes the layout insets and rebuilds the rectangles and the page size right away.
		/// </summary>
		public void SetBorder(int borderSize, int marginSize)
		{
			m_nBorder = borderSize;
			m_nMargin = marginSize;

			OnResize();
		}

		/// <summary>
		/// The new index is clamped into the list. In multiselection mode the item is added to the
		/// selection without clearing the others. The selection event is raised even if the index
		/// did not change.
		/// </summary>
		public void SelectItem(int newIndex)
		{
			if (m_oaItemList.Count==0)
			{
				return;
			}

			int oldSelected = m_nSelectedIndex;

			m_nSelectedIndex = newIndex;

			if (m_nSelectedIndex < 0) 
				m_nSelectedIndex = 0;

			if (m_nSelectedIndex >= m_oaItemList.Count) 
				m_nSelectedIndex = m_oaItemList.Count - 1;

			if (oldSelected != m_nSelectedIndex)
			{
				if (m_oStyle == ListBoxStyle.Multiselection)
				{
					ListBoxItem item = (ListBoxItem)m_oaItemList[m_nSelectedIndex];
					item.IsItemSelected = true;
					m_oaItemList[m_nSelectedIndex] = item;
				}

				m_nSelectedStarted = m_nSelectedIndex;
				m_oScrollbarControl.ShowItem(m_nSelectedIndex);
			}
				
			// Raise selection event
			RaiseSelectionEvent(this, true);
		}

		public int GetItemCount()
		{
			return m_oaItemList.Count;
		}

		#region Event raisers

		/// <summary>
		/// Each raiser does nothing unless wasTriggeredByUser is true; every call in this class
		/// passes true.
		/// </summary>
		protected void RaiseContentsChangedEvent(DSListBox sender, bool wasTriggeredByUser)
		{
			if (!wasTriggeredByUser) return;

			if (ContentsChanged!=null)
			{
				ContentsChanged(sender, EventArgs.Empty);
			}
		}
        
		protected void RaiseDoubleClickEvent(DSListBox sender, bool wasTriggeredByUser)
		{
			if (!wasTriggeredByUser) return;

			if (DoubleClick != null)
			{
				DoubleClick(sender, EventArgs.Empty);
			}
		}

		protected void RaiseSelectionEvent(DSListBox sender, bool wasTriggeredByUser)
		{
			if (!wasTriggeredByUser) return;

			if (Selection != null)
			{
				Selection(sender, EventArgs.Empty);
			}
		}
		#endregion

		#region Properties

		public override bool CanHaveFocus
		{
			get
			{
				return (Visible && Enabled);
			}
		}

		public ListBoxStyle Style
		{
			get
			{
				return m_oStyle;
			}
			set
			{
				m_oStyle = value;
			}
		}

		public int NumberItems
		{
			get { return m_oaItemList.Count; }
		}

		public ListBoxItem this[int index]
		{
			get { return (ListBoxItem)m_oaItemList[index]; }
		}

		public int ScrollbarWidth
		{
			get
			{
				return m_nScrollWidth;
			}
			set 
			{ 
				m_nScrollWidth = value; 
				OnResize();
			}
		}

		public override DSGraphicsWrapper DSGraphicsWrapper
		{
			get
			{
				return base.DSGraphicsWrapper;
			}
			set
			{
				base.DSGraphicsWrapper = value;
				m_oScrollbarControl.DSGraphicsWrapper = value;
			}
		}

		/// <summary>
		/// The scrollbar is moved to the new form together with the list box.
		/// </summary>
		public override DSForm Form
		{
			get
			{
				return m_oForm;
			}
			set
			{
				m_oScrollbarControl.Form = value;
				m_oForm = value;
			}
		}

		/// <summary>
		/// A new font color replaces the Normal and Hidden states of both layers' font blends, as
		/// the constructor does.
		/// </summary>
		public override System.Drawing.Color FontColor
		{
			get
			{
				return base.FontColor;
			}
			set
			{
				base.FontColor = value;

				ColorValue oCV = new ColorValue((int)base.FontColor.R, (int)base.FontColor.G,
					(int)base.FontColor.B, (int)base.FontColor.A);

				// Set up default font colors
				m_oMainLayer_FontColor.States[(int)ControlState.Normal] = oCV;
				m_oSelectionLayer_FontColor.States[(int)ControlState.Normal] = oCV;
				m_oMainLayer_FontColor.States[(int)ControlState.Hidden] = oCV;
				m_oSelectionLayer_FontColor.States[(int)ControlState.Hidden] = oCV;
			}
		}
    
		#endregion
	}

}
