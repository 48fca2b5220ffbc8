/*
 * A base WPF window that the user can drag by its client area with the left button. Cursor
 * positions in device pixels are scaled into WPF units by a DPI factor read once the window loads.
 * While dragging, the proposed position snaps to the edges of the working area of the monitor
 * under the window. After a drag or a resize, the window is clamped back inside the box around all
 * monitors. Fade animations wrap modal show and close, Escape triggers the fade close, and a
 * window-procedure hook swaps the shadow effect of a shadow-styled root Border when activation
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Interop;
using Point = System.Windows.Point;


namespace WpfApplication
{
	/// <summary>
	/// Derived windows turn off clamping, edge snapping or Escape handling through the protected
	/// flags; all three default to on.
	/// </summary>
	public class IWin_Draggable : Window
	{
		#region Variables
		private Border shadowborder;
		/// <summary>
		/// Set only between a left-button press and its release on this window, so moving with the
		/// button held after a press elsewhere does not drag it.
		/// </summary>
		bool bCapture = false;
		/// <summary>
		/// pDown is the cursor at the press and pOrigin the window position at that time; every
		/// move adds the cursor offset to pOrigin.
		/// </summary>
		Point pDown;
		Point pOrigin;

		/// <summary>
		/// Lets the shadow overhang a screen edge, so the visible border lines up with the edge. It
		/// stays 1 on each side unless the root content is a shadow-styled Border.
		/// </summary>
		public Thickness thick_shadow => _thick_shadow;
		private Thickness _thick_shadow = new Thickness(1.0);
		// Matrixからの値を使って以下に格納される
		private double fWeightX = 1.0;
		private double fWeightY = 1.0;
		#endregion

		public IWin_Draggable()
		{
			// Call側でオーバーライド可能な設定
			SnapsToDevicePixels = true;

			// Initialized
			Loaded += new RoutedEventHandler(Window_Loaded);
			SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Magneticの重み係数を設定
			ResetDeviceDPIWeight();
			// FindResource throws when the key is missing, and the empty catch then leaves the
			// default thickness.
			shadowborder = Content as Border;
			if (shadowborder != null)
			{
				try
				{
					if (shadowborder.Style == (Style)FindResource("BorderStyleShadow"))
					{
						_thick_shadow = shadowborder.Margin;
					}
				}
				catch { }
			}
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// A resize can push the window past a monitor edge, so every size change clamps it
			// again.
			SetInsideMonitorArea();
		}

		private void ResetDeviceDPIWeight()
		{
			PresentationSource source = PresentationSource.FromVisual(this);
			if (source != null)
			{
				fWeightX = source.CompositionTarget.TransformFromDevice.M11;
				fWeightY = source.CompositionTarget.TransformFromDevice.M22;
			}
		}
		
		#region Functions

		// WindowのShadowがModalになると表示されないバグ対策のMessageフック
		private const UInt32 WM_NCACTIVATE = 0x0086;

		protected bool bUseInsideMonitorArea = true;
		protected bool bUseMagneticEffect = true;
		protected bool bAllowEscapeKey = true;

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			bCapture = true;
			// PointToScreen returns device pixels; the scaling puts pDown in the same units as
			// Left and Top.
			pDown = PointToScreen(e.GetPosition(this));
			pDown = ConvertPointWithDPI(pDown);
			pOrigin = new Point(Left, Top);
			// The capture keeps moves and the release coming to this window even when the cursor
			// outruns it.
			CaptureMouse();
		}
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			e.Handled = false;
			base.OnMouseLeftButtonUp(e);
			bCapture = false;
			ReleaseMouseCapture();
			// モニタ領域に入っているかチェック
			SetInsideMonitorArea();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (bCapture)
				{
					Point pMove = PointToScreen(e.GetPosition(this));
					pMove = ConvertPointWithDPI(pMove);
					Point pTrans = pOrigin;
					// Example: press at (500,300) with the window at (100,80), then move to
					// (540,290). The offset (40,-10) proposes (140,70) before snapping.
					pMove = new Point(pMove.X - pDown.X, pMove.Y - pDown.Y);
					pTrans.Offset(pMove.X, pMove.Y);

					// 磁気効果
					CalcMagneticEffect(ref pTrans);
					Left = pTrans.X;
					Top = pTrans.Y;
				}
			}
		}


		private Point ConvertPointWithDPI(Point p)
		{
			p.X *= fWeightX;
			p.Y *= fWeightY;
			return p;
		}

		private System.Windows.Rect ConvertRectWithDPI(System.Windows.Rect r)
		{
			r.X *= fWeightX;
			r.Y *= fWeightY;
			r.Width *= fWeightX;
			r.Height *= fWeightY;
			return r;
		}

		private Rectangle ConvertRectWithDPI(Rectangle r)
		{
			System.Windows.Rect wr = new System.Windows.Rect(r.Left, r.Top, r.Width, r.Height);
			wr = ConvertRectWithDPI(wr);
			return new Rectangle((int)wr.Left, (int)wr.Top, (int)wr.Width, (int)wr.Height);
		}


		// 画面の中央に移動する
		public void CenterWindow(Window winTarget = null)
		{
			if (winTarget != null) {
				// The target's midpoint is truncated to whole units before half of this window's
				// size is subtracted.
				int p = (int)(winTarget.Left + winTarget.ActualWidth / 2);
				int q = (int)(winTarget.Top + winTarget.ActualHeight / 2);
				Left = p - ActualWidth / 2;
				Top = q - ActualHeight / 2;
				return;
			}

			// ActualWidth and ActualHeight are zero before layout, so an earlier call puts the
			// top-left corner at the centre.
			var r = SystemParameters.WorkArea;
			int x = (int)(r.Left + r.Width / 2);
			int y = (int)(r.Top + r.Height / 2);
			Left = x- ActualWidth / 2;
			Top = y-ActualHeight / 2;
		}


		protected void SetInsideMonitorArea()
		{
			// モニタ領域に入っているかチェック
			if (!bUseInsideMonitorArea)
			{
				return;
			}

			// The bounds start at zero, so the box always includes the origin.
			int minX = 0;
			int minY = 0;
			int maxX = 0;
			int maxY = 0;

			// 全てのモニタの外接矩形を算出
			foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
			{
				Rectangle r = scr.Bounds;
				r = ConvertRectWithDPI(r);
				minX = Math.Min(minX, r.Left);
				minY = Math.Min(minY, r.Top);
				maxX = Math.Max(maxX, r.Left + r.Width);
				maxY = Math.Max(maxY, r.Top + r.Height);
			}

			// もっとも面積が大きく交差するモニタを利用
			int nMaxArea = 0;
			double pCurLeft = Left;
			double pCurTop = Top;
			// The corners come from the position before any correction and are not updated inside
			// the loop.
			System.Drawing.Point ptLT = new System.Drawing.Point((int)Left, (int)Top);
			System.Drawing.Point ptRB = new System.Drawing.Point((int)(Left + ActualWidth), (int)(Top + ActualHeight));
			foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
			{
				Rectangle r = scr.Bounds;
				r = ConvertRectWithDPI(r);
				Rectangle r2 = new Rectangle((int)Left, (int)Top, (int)ActualWidth, (int)ActualHeight);
				r2.Intersect(r);

				// Only a monitor overlapping more than every earlier one recomputes the target. If
				// none overlaps, Intersect leaves an empty rectangle and the window stays where it
				// is.
				if (nMaxArea < r2.Width * r2.Height)
				{
					nMaxArea = r2.Width * r2.Height;
					// Example: box 0..1920, window 400 wide, shadow 10 and Left 1600. The right
					// edge 2000 exceeds 1930, so Left becomes 1920-400+10 = 1530.
					if (ptLT.X < minX - thick_shadow.Left) { pCurLeft = minX - thick_shadow.Left; }
					else if (ptRB.X > maxX + thick_shadow.Right) { pCurLeft = maxX - ActualWidth + thick_shadow.Right; }
					// Vertical limits come from the chosen monitor, clipped to the box of all
					// monitors.
					int nYBoundMin = Math.Max(minY, r.Top);
					int nYBoundMax = Math.Min(maxY, r.Bottom);
					if (ptLT.Y < nYBoundMin - thick_shadow.Top) { pCurTop = nYBoundMin - thick_shadow.Top; }
					else if (ptRB.Y > nYBoundMax + thick_shadow.Bottom) { pCurTop = nYBoundMax - ActualHeight + thick_shadow.Bottom; }
				}
			}
			Left = pCurLeft;
			Top = pCurTop;
		}
		private void CalcMagneticEffect(ref Point pLT, int dockMargin = 15)
		{
			// 磁石のように画面端付近まで持ってくると画面端にくっついて移動するように
			// dockMarginはマグネットのようにピタッと移動する領域の大きさ [pixel@100%]
			if (!bUseMagneticEffect)
			{
				return;
			}

			// The current rectangle, not the proposed one, picks the monitor. Example with
			// work-area left 0 and shadow 10: a proposed X of 12 is within 15, so X becomes -10.
			Rectangle wndr = new Rectangle((int)(Left / fWeightX), (int)(Top / fWeightY), (int)(ActualWidth / fWeightX), (int)(ActualHeight / fWeightY));
			// もっとも面積が大きく交差するモニタを利用してWorkAreaをコピー
			Rectangle r = System.Windows.Forms.Screen.FromRectangle(wndr).WorkingArea;
			// DPI補正（WorkAreaを利用）
			r = ConvertRectWithDPI(r);

			// 左上（見た目）を判定する
			if (Math.Abs(pLT.X - r.Left) <= dockMargin) { pLT.X = r.Left - thick_shadow.Left; }
			// The right and bottom tests run last, so when both opposite edges are within the
			// margin, the right or bottom edge wins.
			if (Math.Abs(pLT.Y - r.Top) <= dockMargin) { pLT.Y = r.Top - thick_shadow.Top; }

			// 右下（見た目）を判定する
			if (Math.Abs((pLT.X + ActualWidth) - r.Right) <= dockMargin) { pLT.X = r.Right - ActualWidth + thick_shadow.Right; }
			if (Math.Abs((pLT.Y + ActualHeight) - r.Bottom) <= dockMargin) { pLT.Y = r.Bottom - ActualHeight + thick_shadow.Bottom; }
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (!e.Handled)
			{
				// ControlとKeyを合わせて見る場合はこの順で処理
				bool bHandle = true;
				if (e.Key == Key.Escape)
				{
					if (bAllowEscapeKey)
					{
						// Escape is marked handled after starting the fade, so it does not reach
						// controls; other keys pass through.
						MyClose();
					}
					else
					{
						bHandle = false;
					}
				}
				else
				{
					bHandle = false;
				}

				if (bHandle)
				{
					e.Handled = true;
				}
			}
			base.OnPreviewKeyDown(e);
		}
		#endregion


		#region MyShowDialog 拡張

		/// <summary>
		/// フェード表示付きのモーダル表示を親指定で行う
		/// </summary>
		public bool? MyShowDialog(Window winOwner = null)
		{
			// Any visibility other than Collapsed only focuses the window and returns Focus's
			// result.
			if (Visibility == Visibility.Collapsed)
			{
				if (Owner == null)
				{
					// An owner that is already set is kept.
					Owner = winOwner;
				}

				// フェードイン 開始
				DoubleAnimation da = new DoubleAnimation();
				da.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100));
				da.FillBehavior = FillBehavior.HoldEnd;
				da.AccelerationRatio = 0.8;
				da.From = 0.0;
				da.To = 1.0;
				// The fade must start before ShowDialog, which blocks until the window closes.
				BeginAnimation(OpacityProperty, da);

				return ShowDialog();
			}

			// 既に表示されている場合はフォーカスを移す
			return Focus();
		}

		/// <summary>
		/// フェード表示付きで終了する
		/// </summary>
		public void MyClose()
		{
			// フェードアウト 開始（現在の表示状態から）
			DoubleAnimation da = new DoubleAnimation();
			da.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100));
			da.FillBehavior = FillBehavior.HoldEnd;
			da.AccelerationRatio = 0.8;
			// Starting from the current Opacity avoids a jump if the fade-in is still running.
			da.From = Opacity;
			da.To = 0.0;
			da.Completed += delegate (object param, EventArgs args) { Close(); };
			BeginAnimation(OpacityProperty, da);
		}
		#endregion

		#region 状態保持/復帰

		//=================================================================
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (Owner != null)
			{
				Owner.Focus();
			}

			GC.Collect();
		}

		//=================================================================
		protected override void OnSourceInitialized(EventArgs e)
		{

			base.OnSourceInitialized(e);
			// The native handle the hook needs exists from this point on.
			HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			hwndSource.AddHook(WndProc);
		}

		// Modal表示でShadow表示がされないことに対する対策用
		// ウィンドウプロシージャ
		IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_NCACTIVATE)
			{
				if (shadowborder != null)
				{
					try { 
						if (shadowborder.Style == (Style)FindResource("BorderStyleShadow"))
						{
							// A wParam of 1 means the window is drawn active; any other value gets
							// the off effect.
							if (wParam == (IntPtr)(1))
							{
								// Active
								shadowborder.Effect = (DropShadowEffect)FindResource("ShadowEffect");
							}
							else
							{
								// Inactive
								shadowborder.Effect = (DropShadowEffect)FindResource("ShadowEffectOff");
							}
						}
					}
					catch { }
				}
			}
			// Returning zero without setting handled lets WPF process the message normally.
			return IntPtr.Zero;
		}
		#endregion
	}
}
