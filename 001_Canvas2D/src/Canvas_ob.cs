/*
 * Keeps the canvas's objects in the linked list `_objs`, whose order is both the drawing order and
 * the z-order. It deletes, replaces, groups and ungroups objects, and calls UpdateObjOrders
 * afterwards to renumber ZOrder by list position. DrawMainDrawing paints the whole list, while
 * FlattenObj paints a single object onto a bitmap. Hit tests walk the list chosen by the active
 * tool in reverse, so the object drawn last wins. The selection lives in `_selObj`, and
 * SelectedObj and UpdateSelObj keep it pointing at an object that is still selected. The file also
 * holds helpers for redraw, scrolling, layout, resize handles, and the nested buffer and enum
 * types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Canvas2D.Object;

namespace Canvas2D
{
	public sealed partial class Canvas:UserControl
	{
		[DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hWnd,int msg,bool wParam,int lParam);

		/// <summary>
		/// Removes only the first object with this id. The next node is saved before removal so the
		/// walk never touches a detached node. The object is hidden, the selection is cleared if
		/// the object held it, and then it is disposed. Z-orders are renumbered even when no id
		/// matched.
		/// </summary>
		protected void DeleteObj(int id)
		{
			LinkedListNode<VObject> node=_objs.First;
			LinkedListNode<VObject> nextNode;

			while(node!=null)
			{
				nextNode=node.Next;
				if(node.Value.Id==id)
				{
					node.Value.VisibleInCanvas=false;
					_objs.Remove(node);

					if(node.Value==_selObj)
					{
						SelectedObj=null;
					}

					node.Value.Dispose();
					break;
				}
				node=nextNode;
			}

			UpdateObjOrders(true);
		}

		/// <summary>
		/// Fast mode favours speed for text, compositing and interpolation but keeps antialiasing.
		/// Other modes use ClearType and the configured `_ipMode`. The back image is scaled by the
		/// percentage factors: a 200px-wide image with factor 0.5 is drawn 100px wide. Objects are
		/// drawn in list order, so later ones cover earlier ones.
		/// </summary>
		protected void DrawMainDrawing(Graphics g,bool drawBackImage)
		{
			if(_drawMode==DrawModes.Fast)
			{
				g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
				g.CompositingQuality=System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			}
			else
			{
				g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.InterpolationMode=_ipMode;
			}

			if(drawBackImage)
			{
				g.Clear(ImageBox.BackColor);
				if(_backImage!=null)
				{
					g.DrawImage(_backImage,_backImagePos.X,_backImagePos.Y,_backImage.Width*_backImageSizePct.Width,_backImage.Height*_backImageSizePct.Height);
				}
			}
			foreach(VObject obj in _objs)
			{
				obj.Draw(g);
			}
		}

		protected void EnableRedraw(bool enable)
		{
			EnableRedraw(enable,true);
		}

		protected void EnableRedraw(bool enable,bool onParent)
		{
			EnableRedraw(enable,onParent,true);
		}

		/// <summary>
		/// The parent is the target only when onParent is set and a parent exists. The refresh runs
		/// only when redraw is turned back on. The shorter overloads pass true for onParent and
		/// refresh.
		/// </summary>
		protected void EnableRedraw(bool enable,bool onParent,bool refresh)
		{
			Control ctl=this;

			if(onParent && this.Parent!=null)
			{
				ctl=this.Parent;
			}

			SendMessage(ctl.Handle,11,enable,0);
			if(enable)
			{
				if(refresh)
				{
					ctl.Refresh();
				}
			}
		}

		/// <summary>
		/// When dstImg is null, a white bitmap the size of the ImageBox client area is created and
		/// handed back through ref. The caller owns that image. The negative translation moves
		/// drawing relative to the back image's origin: with the back image at (20,10), an object
		/// at (25,15) lands at (5,5).
		/// </summary>
		protected void FlattenObj(VObject obj,ref Image dstImg)
		{

			Graphics g=null;

			if(dstImg==null)
			{
				dstImg=new Bitmap(ImageBox.ClientSize.Width,ImageBox.ClientSize.Height);
				g=Graphics.FromImage(dstImg);
				g.Clear(Color.White);
			}
			else
			{
				g=Graphics.FromImage(dstImg);
			}

			Matrix m=new Matrix();
			m.Translate(-_backImagePos.X,-_backImagePos.Y);
			g.Transform=m;
			g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			obj.Draw(g);
			g.Dispose();
		}

		/// <summary>
		/// The Object tool gets `_newObj` and SelectMultiArea gets `_newAreaObj`. SelectArea yields
		/// null.
		/// </summary>
		protected VObject GetActiveNewObj()
		{
			VObject obj=null;

			switch(_activeTool)
			{
				case Tools.Object:
					obj=_newObj;
					break;
				case Tools.SelectMultiArea:
					obj=_newAreaObj;
					break;
				case Tools.SelectArea:
					break;
			}

			return obj;
		}

		/// <summary>
		/// For the Object tool this is the live `_objs` list, so changes to it affect the canvas.
		/// SelectArea gets a fresh list holding `_selAreaObj` when it is set. Pan gets an empty
		/// list, so nothing can be hit.
		/// </summary>
		protected LinkedList<VObject> GetActiveObjs()
		{
			LinkedList<VObject> objs=null;

			switch(_activeTool)
			{
				case Tools.Object:
					objs=_objs;
					break;
				case Tools.SelectMultiArea:
					objs=_objAreas;
					break;
				case Tools.SelectArea:
					objs=new LinkedList<VObject>();
					if(_selAreaObj!=null)
					{
						LinkedListNode<VObject> node=objs.AddFirst(_selAreaObj);
					}
					break;
				case Tools.Pan:
					objs=new LinkedList<VObject>();
					break;
			}

			return objs;
		}

		/// <summary>
		/// The list is walked from last to first, so the topmost object wins and its control-point
		/// index comes from IsHit. With no hit, the results are null and -1.
		/// </summary>
		protected void GetHitObject(PointF loc, out VObject objHit, out int ixCPHit)
		{
			foreach(VObject obj in GetActiveObjs().Reverse())
			{
				if(obj.IsHit(loc,out ixCPHit))
				{
					objHit=obj;
					return;
				}
			}
			objHit=null;
			ixCPHit=-1;
		}

		protected void GroupObjs(VObject[] objs)
		{
			GroupObjs(objs,-1);
		}

		/// <summary>
		/// This acts only with the Object tool and at least two objects. An id of -1 keeps the new
		/// container's own id. Members leave `_objs` and get their ParentId set before the
		/// container takes them, and then the container becomes the selection.
		/// </summary>
		protected void GroupObjs(VObject[] objs,int id)
		{
			if(_activeTool==Tools.Object)
			{
				if(objs.Length>1)
				{
					VContainer con=(VContainer)CreateDefaultObj(Size,PointF.Empty);

					if(id!=-1)
					{
						con.Id=id;
					}

					foreach(VObject obj in objs)
					{
						bool removed=_objs.Remove(obj);
						obj.ParentId=con.Id;
					}
					con.SetObjs(objs);
					SelectedObj=con;
				}
			}
		}

		/// <summary>
		/// The old Graphics and bitmap are disposed before new ones are made at `_orgCanvasSize`.
		/// The bitmap uses premultiplied 32-bit ARGB.
		/// </summary>
		protected void InitCanvasBuffer()
		{
			if(_gCanvas!=null) _gCanvas.Dispose();
			if(_bmpCanvas!=null) _bmpCanvas.Dispose();
			_bmpCanvas=new Bitmap(_orgCanvasSize.Width,_orgCanvasSize.Height,
				System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			_gCanvas=Graphics.FromImage(_bmpCanvas);
		}

		/// <summary>
		/// Builds eight 6x6 resize handles, each storing its index in Tag. Indices 0/7 get the
		/// NW-SE cursor, 1/6 vertical, 2/5 NE-SW and 3/4 horizontal. SetChildIndex(pic,0) puts each
		/// handle in front of the other child controls.
		/// </summary>
		protected void InitPicCPs()
		{
			_cpPics=new Panel[8];
			for(int ix=0;ix<_cpPics.Length;ix++)
			{
				Panel pic=new Panel();

				pic.MouseDown+=new MouseEventHandler(PicBox_ResizeStart);
				pic.MouseMove+=new MouseEventHandler(PicBox_ResizeMove);
				pic.MouseUp+=new MouseEventHandler(PicBox_ResizeEnd);

				switch(ix)
				{
					case 0:
					case 7:
						pic.Cursor=Cursors.SizeNWSE;
						break;
					case 1:
					case 6:
						pic.Cursor=Cursors.SizeNS;
						break;
					case 2:
					case 5:
						pic.Cursor=Cursors.SizeNESW;
						break;
					case 3:
					case 4:
						pic.Cursor=Cursors.SizeWE;
						break;
				}

				pic.BackColor=Color.White;
				pic.BorderStyle=BorderStyle.FixedSingle;
				pic.Size=new Size(6,6);
				pic.Tag=ix;
				this.Controls.Add(pic);
				this.Controls.SetChildIndex(pic,0);
				_cpPics[ix]=pic;
			}
		}

		/// <summary>
		/// Styles an object as a selection marquee: zero opacity, and a solid border of width 0 in
		/// the system highlight colour. Frames hide their control points and callouts hide their
		/// position handle.
		/// </summary>
		protected void InitSelAreaObj(VObject obj)
		{
			obj.BorderDash=DashStyle.Solid;
			obj.FillEnabled=true;
			obj.Visible=true;
			obj.FillType=VObject.FillTypes.Solid;
			(obj as VObject).BorderWidth=0;
			obj.BorderVisible=true;
			obj.Opacity=0f;
			obj.BorderColor=SystemColors.Highlight;
			if(obj is VRectFrame)
			{
				(obj as VRectFrame).HideCPs=true;
			}
			if(obj is VCallout)
			{
				(obj as VCallout).ShowPositionCP=false;
			}
		}

		/// <summary>
		/// The mouse position is converted to ImageBox client coordinates, then unzoomed and
		/// rounded. The result is true only when no active object is hit and a back image exists.
		/// </summary>
		protected bool IsMouseOnBackImage()
		{
			Point pt=Point.Round(ToUnzoomedPoint(ImageBox.PointToClient(MousePosition)));
			VObject obj;
			int ixCP;

			GetHitObject(pt,out obj,out ixCP);

			return (obj==null && _backImage!=null);
		}

		protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
		{
			if(Focused)
			{
				// doMove starts true only for an arrow key with a selection, and any other key
				// clears it in the default branch. Each visible selected object moves by
				// `_vMoveSize` or `_hMoveSize`.
				if(msg.Msg==0x100 || msg.Msg == 0x104) //WM_KEYDOWN or WM_SYSKEYDOWN
				{
					bool doMove=HasSelection&&(keyData==Keys.Up||keyData==Keys.Down||keyData==Keys.Left||keyData==Keys.Right);
					VObject[] selObjs=SelObjs;

					foreach(VObject obj in selObjs)
					{
						if(obj.Visible)
						{
							// The bound is captured before the move so that the area the object
							// leaves gets repainted.
							Rectangle rect=obj.Bound;

							switch(keyData)
							{
								case Keys.Up:
									obj.Move(new SizeF(0,-_vMoveSize));
									break;
								case Keys.Down:
									obj.Move(new SizeF(0,_vMoveSize));
									break;
								case Keys.Left:
									obj.Move(new SizeF(-_hMoveSize,0));
									break;
								case Keys.Right:
									obj.Move(new SizeF(_hMoveSize,0));
									break;
								default:
									doMove=false;
									break;
							}
							if(doMove)
							{
								obj.UpdateCPs(_selObj.ShowCPs);
								ImageBox.Invalidate(rect);
								obj.VisibleInCanvas=true;
							}
						}
					}

					// Returning true consumes the arrow key so it does not reach base handling.
					if(doMove)
					{
						OnSelectedObjMoved(new CanvasEventArgs(selObjs,null));
						return true;
					}
				}
			}

			return base.ProcessCmdKey(ref msg,keyData);
		}

		/// <summary>
		/// A node is removed when its id matches. When obj is a container, every node whose id the
		/// container holds is removed too, and the loop runs to the end. Otherwise the loop stops
		/// after the first match. The replacement is reinserted only if it has a Canvas, and it
		/// takes the Selected flag of the last removed object.
		/// </summary>
		protected void ReplaceObj(VObject obj)
		{
			bool wasSelected=false;

			LinkedListNode<VObject> node=_objs.First;
			LinkedListNode<VObject> nextNode;

			for(;node!=null;node=nextNode)
			{
				nextNode=node.Next;
				if(node.Value.Id!=obj.Id)
				{
					if(!(obj is VContainer))
					{
						continue;
					}
					if(!(obj as VContainer).Contains(node.Value.Id))
					{
						continue;
					}
				}
				VObject oldObj=node.Value;
				wasSelected=oldObj.Selected;
				// The replacement takes over the selection before the old object is disposed.
				if(oldObj==_selObj)
				{
					SelectedObj=obj;
				}
				oldObj.VisibleInCanvas=false;
				oldObj.Dispose();
				_objs.Remove(node);
				if(!(obj is VContainer))
				{
					break;
				}
			}

			if(obj.Canvas!=null)
			{
				obj.Selected=wasSelected;
				AddObjectInOrder(obj);
				obj.Invalidate();
			}
			UpdateObjOrders(true);
		}

		/// <summary>
		/// This runs only while focused and when objs is not empty. A commit clears
		/// `_replacedObjs`. Otherwise the first uncommitted call records the original selected
		/// objects, and later previews leave that record alone. Each selected object found in the
		/// list is swapped in place for a clone of objs at the same index. This keeps list order,
		/// so objs needs at least that many entries.
		/// </summary>
		protected void ReplaceSelObj(List<VObject> objs,bool commit)
		{
			if(Focused)
			{
				if(objs.Count>0)
				{
					List<LinkedListNode<VObject>> replacedObjNodes=new List<LinkedListNode<VObject>>();
					bool firstReplace=false;

					if(commit)
					{
						_replacedObjs.Clear();
					}
					else if(_replacedObjs.Count==0)
					{
						firstReplace=true;
					}

					foreach(VObject obj in SelObjs)
					{
						LinkedListNode<VObject> objNode=_objs.Find(obj);
						if(objNode!=null)
						{
							replacedObjNodes.Add(objNode);
						}
						if(firstReplace)
						{
							_replacedObjs.Add(obj);
						}
					}

					for(int ix=0;ix<replacedObjNodes.Count;ix++)
					{
						VObject obj=(VObject)objs[ix].Clone();
						obj.Canvas=this;
						obj.ReplacedObj=replacedObjNodes[ix].Value;
						obj.Selected=true;
						if(obj is VImage)
						{
							VImage vImage=(VImage)obj;
							if(vImage.ImgUrl=="br_noImg.png")
							{
								vImage.LoadImage(vImage.ImgUrl);
							}
						}

						// The union of the old and new bounds is repainted so that both the
						// removed and the added pixels are refreshed.
						Rectangle oldRect=Rectangle.Round(RectangleF.Union(replacedObjNodes[ix].Value.UpdateBound(),obj.UpdateBound()));
						ImageBox.Invalidate(oldRect);
						replacedObjNodes[ix].Value=obj;
					}
					SelectedObj=replacedObjNodes[0].Value;
				}
			}
		}

		/// <summary>
		/// Each value is clamped into its scroll bar's range before it is assigned: -5 with a
		/// minimum of 0 becomes 0.
		/// </summary>
		protected void SetScrollBarValue(int hScrollValue,int vScrollValue)
		{
			if(hScrollValue<HorizontalScroll.Minimum)
			{
				hScrollValue=HorizontalScroll.Minimum;
			}
			else if(hScrollValue>HorizontalScroll.Maximum)
			{
				hScrollValue=HorizontalScroll.Maximum;
			}

			HorizontalScroll.Value=hScrollValue;

			if(vScrollValue<VerticalScroll.Minimum)
			{
				vScrollValue=VerticalScroll.Minimum;
			}
			else if(vScrollValue>VerticalScroll.Maximum)
			{
				vScrollValue=VerticalScroll.Maximum;
			}
			VerticalScroll.Value=vScrollValue;

			UpdateCanvasPos();
		}

		/// <summary>
		/// When the container is in the list, its children are inserted right after it in their own
		/// order and selected. Otherwise they go in through AddObjectInOrder. If removal by
		/// reference fails, the container is deleted by id instead. A non-container gives an empty
		/// list.
		/// </summary>
		protected List<VObject> UngroupObj(VObject obj)
		{
			List<VObject> objs=new List<VObject>();
			if(obj is VContainer)
			{
				VContainer container=(VContainer)obj;

				LinkedListNode<VObject> conNode=_objs.Find(container);

				VObject[] childObjs=container.GetObjs();
				foreach(VObject child in childObjs)
				{
					if(conNode!=null)
					{
						// Each child is added after the one before it, so the children keep their
						// order.
						conNode=_objs.AddAfter(conNode,child);
						child.Selected=true;
					}
					else
					{
						AddObjectInOrder(child);
					}
					if(child is VRectFrame)
					{
						(child as VRectFrame).HideCPs=false;
					}
					objs.Add(child);
				}
				if(!_objs.Remove(container))
				{
					DeleteObj(container.Id);
				}
				container.Selected=false;
				UpdateSelObj(container);
			}
			return objs;
		}

		/// <summary>
		/// When centring, the offset is half the spare client space: client 800 and ImageBox 600
		/// give x=100. An ImageBox of 1000 gives -100, which is clamped to the scroll margin.
		/// Resize is unhooked around PerformLayout so the layout does not re-enter Canvas_Resize.
		/// </summary>
		protected void UpdateCanvasLayout()
		{
			if(_centerCanvas)
			{
				Point pos=Point.Empty;
				pos.X=(this.ClientSize.Width-ImageBox.Width)/2;
				if(HorizontalScroll.Value==0)
				{
					int orgScrollX=HorizontalScroll.Value;
					if(pos.X<AutoScrollMargin.Width)
					{
						pos.X=AutoScrollMargin.Width;
						orgScrollX=0;
					}
					ImageBox.Left=pos.X;
					HorizontalScroll.Value=orgScrollX;
				}
				else if(!HorizontalScroll.Visible)
				{
					ImageBox.Left=pos.X;
				}
				pos.Y=(this.ClientSize.Height-ImageBox.Height)/2;
				if(VerticalScroll.Value==0)
				{
					int orgScrollY=VerticalScroll.Value;
					pos.Y=(this.ClientSize.Height-ImageBox.Height)/2;
					if(pos.Y<AutoScrollMargin.Height)
					{
						pos.Y=AutoScrollMargin.Height;
						orgScrollY=0;
					}
					ImageBox.Top=pos.Y;
					VerticalScroll.Value=orgScrollY;
				}
				else if(!VerticalScroll.Visible)
				{
					ImageBox.Top=pos.Y;
				}
			}
			else
			{
				//Canvas reset
				if(HorizontalScroll.Value==0)
				{
					if(ImageBox.Left!=AutoScrollMargin.Width)
					{
						ImageBox.Left=AutoScrollMargin.Width+Padding.Left;
					}
				}
				if(VerticalScroll.Value==0)
				{
					if(ImageBox.Top!=AutoScrollMargin.Height)
					{
						ImageBox.Top=AutoScrollMargin.Height+Padding.Top;
					}
				}
			}

			this.Resize-=new EventHandler(Canvas_Resize);
			PerformLayout();
			this.Resize+=new EventHandler(Canvas_Resize);
		}

		/// <summary>
		/// ZOrder equals the list index, starting at 0 for the object drawn first.
		/// `_disableLastUpdateObj` holds the given flag only while the loop runs and is then reset
		/// to false.
		/// </summary>
		protected void UpdateObjOrders(bool disableLastUpdateObj)
		{
			_disableLastUpdateObj=disableLastUpdateObj;

			int ix=0;

			LinkedListNode<VObject> node=_objs.First;
			LinkedListNode<VObject> nextNode;

			while(node!=null)
			{
				node.Value.ZOrder=ix++;
				nextNode=node.Next;
				node=nextNode;
			}
			_disableLastUpdateObj=false;
		}

		/// <summary>
		/// Fills `_selObj` only when it is empty, taking the first entry of SelObjs.
		/// </summary>
		protected void UpdateSelObj(bool generateEvent)
		{
			if(_selObj==null)
			{
				VObject[] objs=SelObjs;
				if(objs.Length>0)
				{
					_selObj=objs[0];
					if(generateEvent)
					{
						OnSelectedObjChanged(new CanvasEventArgs(_selObj));
					}
				}
			}
		}

		/// <summary>
		/// When the tracked selection is no longer Selected, the selection moves to the first
		/// remaining selected object, or to null if none remain.
		/// </summary>
		protected void UpdateSelObj(VObject obj)
		{
			if(_selObj==obj)
			{
				if(obj!=null)
				{
					if(!obj.Selected)
					{
						VObject[] objs=SelObjs;
						SelectedObj=objs.Length==0 ? null : objs[0];
					}
				}
			}
		}

		[Serializable]
		public sealed class ObjBuffer
		{
			public int IxActive;
			public List<VObject> Objs;

			public ObjBuffer()
			{
				IxActive=-1;
				Objs=new List<VObject>();
			}

			/// <summary>
			/// True only when IxActive indexes into Objs: with 3 objects, IxActive 3 is invalid,
			/// and so is the default of -1.
			/// </summary>
			public bool IsValid
			{
				get
				{
					if(IxActive>=0)
					{
						return IxActive<Objs.Count;
					}
					return false;
				}
			}
		}

		[Serializable]
		public sealed class UndoRedoBuffer
		{
			public List<int> ObjIds;
			public UndoRedoType Type;

			public UndoRedoBuffer()
			{
			}
		}

		public enum Actions
		{
			None=0,
			Pan=1,
			SelectObjects=2,
			AddObject=3,
			MoveObjects=4,
			ResizeObject=5,
			AddObjectCP=6,
			MoveBackImage=7,
			ResizePicBox=8,
		}

		public enum DrawModes
		{
			Normal=0,
			Fast=1,
			Flatten=2,
			SaveImage=3,
		}

		public enum ResizeType
		{
			Width=0,
			Height=1,
			Both=2,
		}

		/// <summary>
		/// Decides which list GetActiveObjs returns and which object GetActiveNewObj returns.
		/// </summary>
		public enum Tools
		{
			SelectArea=0,
			SelectMultiArea=1,
			Pan=2,
			Object=3,
		}

		public enum UndoRedoType
		{
			Normal=0,
			Group=1,
			Ungroup=2,
		}
	}
}
