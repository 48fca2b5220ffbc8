/*
 * Draws an audio level display into GridVis in one of several styles that the user can cycle
 * through. A producer passes the latest 16-bit sample buffer to DrawVis, which only stores the
 * pointer, byte size and init flag. A 100 ms DispatcherTimer then calls _DrawVis, which clears
 * GridVis and rebuilds every shape for the current style. Three styles keep a rolling sample
 * history so the trace scrolls, while the waveform and block styles use only the current buffer.
 * Changing the style stores it in the shared view model and redraws the empty state.
 */
using CLILordaZa;
using NamespaceManaged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace WpfApplication
{
    /// <summary>
    /// Con_Vis.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Con_Vis : UserControl
    {
        const int px_el_radius = 3;
        MainWindowViewModel vm;
        CLordaZa gomrec;
        public Con_Vis()
        {
            // vm is set before InitializeComponent and InitVisAnimation because the vs setter,
            // reached from InitVisAnimation, writes to it, and the drawing code reads its colour
            // and state.
            vm = MainWindowViewModel.GetInstance();
            this.DataContext = vm;

            gomrec = CLordaZa.GetInstance();

            InitializeComponent();
            InitVisAnimation();

            // The hover popup starts invisible; area_vis_MouseEnter and area_vis_MouseLeave fade
            // it between 0 and 1.
            popup.Opacity = 0;
        }

        void InitVisAnimation()
        {
            vis_timer.Interval = TimeSpan.FromMilliseconds(100);
            vis_timer.Tick += vis_timer_Tick;
            vis_timer.Start();
            // Assigning through the property restores the style kept in the view model and,
            // through its setter, draws the empty state once.
            vs = vm.vis_style;
        }

        void vis_timer_Tick(object sender, EventArgs e)
        {
            _DrawVis();
        }

        public void InitCanvasVis()
        {
            InitVis();
        }

        /// <summary>
        /// Left click steps forward through the styles, right click steps back.
        /// </summary>
        void ChangeVis(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                SetVisStyleNext(false);
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                SetVisStyleNext(true);
            }
        }

        DispatcherTimer vis_timer = new System.Windows.Threading.DispatcherTimer(
                                             System.Windows.Threading.DispatcherPriority.Normal);
        /// <summary>
        /// _pData and _nSize hold the latest buffer from DrawVis; _nSize counts bytes, as the
        /// waveform style divides it by 4 bytes per stereo frame.
        /// </summary>
        unsafe int _nSize;
        unsafe short* _pData = null;
        /// <summary>
        /// Starts true so the first draw shows the empty state.
        /// </summary>
        bool _bInit = true;

        VIS_STYLE _vs = VIS_STYLE.VS_DEFAULT;
        /// <summary>
        /// Only stores the pointer; the samples are read on later timer ticks, so the memory must
        /// stay valid until a newer buffer replaces it. Passing bInit true makes the next draw
        /// reset the history and show the empty state.
        /// </summary>
        public unsafe void DrawVis(short* pData, int nSize, bool bInit = false)
        {
            _pData = pData;
            _nSize = nSize;
            _bInit = bInit;
        }
        VIS_STYLE vs
        {
            get
            {
                return _vs;
            }
            set
            {
                // Every style change redraws in the init state, which clears the history lists of
                // the scrolling styles.
                _vs = value;
                vm.vis_style = _vs;
                InitVis();
            }
        }
        public void SetVisStyle(VIS_STYLE style)
        {
            vs = style;
        }
        /// <summary>
        /// Steps one style forward or back and wraps: past VS_BLOCK it returns to VS_BEGIN, and
        /// before VS_BEGIN it goes to VS_BLOCK.
        /// </summary>
        public void SetVisStyleNext(bool bReverse = false)
        {
            if (!bReverse)
            {
                VIS_STYLE next = (VIS_STYLE)((int)vs + 1);
                vs = next;
                if (next > VIS_STYLE.VS_BLOCK)
                {
                    vs = VIS_STYLE.VS_BEGIN;
                }

            }
            else
            {
                VIS_STYLE next = (VIS_STYLE)((int)vs - 1);
                vs = next;
                if (next < VIS_STYLE.VS_BEGIN)
                {
                    vs = VIS_STYLE.VS_BLOCK;
                }
            }
        }
        public void InitVis()
        {
            _bInit = true;
            _DrawVis();

        }
        unsafe void _DrawVis(bool bSizeChanged = false)
        {
            // No data has come yet: draw the empty state.
            bool bInit = _bInit || (_pData == null);
            // Only VS_NONE shows the vis_none element, so every other style hides it before
            // drawing.
            if (vs != VIS_STYLE.VS_NONE)
                vis_none.Visibility = Visibility.Collapsed;
            switch (vs)
            {
                case VIS_STYLE.VS_WAVEFORM: DrawVis_Waveform(_pData, _nSize, bInit); break;
                case VIS_STYLE.VS_NEW2: DrawVis_New2(_pData, _nSize, bInit, bSizeChanged); break;
                case VIS_STYLE.VS_NEW3: DrawVis_New3(_pData, _nSize, bInit, bSizeChanged); break;
                case VIS_STYLE.VS_NEW4: DrawVis_New4(_pData, _nSize, bInit, bSizeChanged); break;
                case VIS_STYLE.VS_BLOCK: DrawVis_Block(_pData, _nSize, bInit); break;
                case VIS_STYLE.VS_NONE: DrawVis_None(bInit); break;
            }
            // The init flag lasts for one draw only; later ticks use the stored buffer until
            // DrawVis or InitVis sets it again.
            _bInit = false;
        }
        unsafe void DrawVis_Waveform(short* pData, int nSize, bool bInit)
        {
            // 색
            SolidColorBrush stroke = new SolidColorBrush(vm.clrVis);

            #region initial
            // The whole grid is rebuilt each tick, so shapes from the previous frame never pile
            // up.
            GridVis.Children.Clear();
            Polyline pline = new Polyline();
            pline.VerticalAlignment = VerticalAlignment.Top;
            pline.Stroke = stroke;
            GridVis.Children.Add(pline);
            #endregion initial

            #region variables
            // 가로 폭, 세로 폭, 세로 중간값
            double l = area_vis.ActualWidth;
            double h = area_vis.ActualHeight;
            double m = h / 2;

            // 그리기 전에 일시정지 또는 정지 상태일 때 
            if ((vm.rec_state != MainWindowViewModel.RECSTATE.STATE_REC) && (!vm.bForceVis))
            {
                bInit = true;
            }

            // The empty state is a flat line across the vertical centre.
            if (bInit == true)
            {
                pline.Points.Add(new Point(0, m));
                pline.Points.Add(new Point(l, m));
                return;
            }

            // 16 bit ( 한 픽셀 당 16비트 ) ( 2바이트 )
            const int ui_pixel_per_sz = 2; // int8_t형(바이트) 형식으로 데이터가 들어오니까
            // 채널 개수
            int ui_channel_count = 2;

            // 1 픽셀 16비트, 2채널
            int ui_frame_sz = ui_pixel_per_sz * ui_channel_count;

            // 포인트 전체 개수
            int n_total_pt_cnt = nSize / ui_frame_sz;
            // 필요한 n_point_count(가로 픽셀)와 n_total_point_cnt의 비(1이면 일치, 양의정수)
            int n_step_size = (n_total_pt_cnt >= l) ? (int)(n_total_pt_cnt / l) : 1;
            #endregion variables

            // The step between sampled frames maps one frame to one pixel column: 4096 bytes give
            // 1024 frames, and a width of 300 gives a step of 3 (1024 / 300, truncated).
            int n_drawn_pt_cnt = 0;
            int n_wanted_cnt = (int)l;
            // When the buffer has fewer frames than the width, the loop repeats the same frames in
            // further batches until the width is filled. With 100 frames and a width of 300, it
            // draws frames 0 to 99 three times, at x 0 to 99, 100 to 199 and 200 to 299.
            do
            {
                int n_batch_cnt = (n_total_pt_cnt >= n_wanted_cnt) ? n_wanted_cnt : n_total_pt_cnt;

                for (int k = 0; k < n_batch_cnt; k++)
                {
                    // The index skips by the channel count, so only the first sample of each
                    // interleaved frame is read.
                    Int16 val = pData[k * n_step_size * ui_channel_count];

                    // Full scale maps to the plot height around the centre, and WPF y grows
                    // downward, so positive samples sit below the centre: with h = 100, a sample
                    // of 16384 lands at y 75.
                    val = (Int16)(Math.Round((val / 65535f) * h + m));
                    pline.Points.Add(new Point(k + n_drawn_pt_cnt, val));
                }

                n_drawn_pt_cnt += n_batch_cnt;
                n_wanted_cnt -= n_batch_cnt;
            }
            while (n_wanted_cnt != 0);
        }

        #region new(2016.12.15~)
        /// <summary>
        /// Scrolling history for VS_NEW2, capped at 4000 samples; it is cleared whenever the style
        /// draws in the init state.
        /// </summary>
        List<Int16> list_new2 = new List<Int16>();

        unsafe void DrawVis_New2(short* pData, int nSize, bool bInit, bool bSizeChanged)
        {
            GridVis.Children.Clear();

            // 색
            SolidColorBrush stroke = new SolidColorBrush(vm.clrVis);
            SolidColorBrush line_c = new SolidColorBrush(vm.clrVis);
            byte r = vm.clrVis.R;
            byte g = vm.clrVis.G;
            byte b = vm.clrVis.B;
            // Inverted clrVis colour for the head marker; for example, 200, 100, 0 becomes 55,
            // 155, 255.
            r = (byte)(255 - r);
            g = (byte)(255 - g);
            b = (byte)(255 - b);
            SolidColorBrush cut = new SolidColorBrush(Color.FromArgb(255, r, g, b));

            double l = area_vis.ActualWidth;
            double h = area_vis.ActualHeight;
            double m = h / 2;

            int line_x = 0;

            if (bInit)
            {
                list_new2.Clear();
            }
            else
            {
                const int nCh = 2;
                const int step = 5;
                // Five samples are taken per tick at even spacing across the buffer. An odd offset
                // is made even so every index falls on the first sample of an interleaved pair:
                // 4096 bytes give an offset of 409, lowered to 408, which yields indices 0, 408,
                // 816, 1224 and 1632.
                int nOffset = (nSize / nCh / step);
                if (nOffset % 2 == 1)
                {
                    nOffset -= 1;
                }

                // The trace fills at most 70 percent of the width, leaving the rest of the width
                // for the centre line.
                line_x = (int)(l * 0.7);

                const int MIN = 4000;
                #region MODE_ON
                // Resize redraws come from SizeChanged rather than the timer, so they show the
                // existing history without adding samples.
                if (!bSizeChanged)
                {
                    if ((vm.rec_state == MainWindowViewModel.RECSTATE.STATE_REC) || (vm.bForceVis))
                    {
                        // 새로 추가
                        for (int i = 0; i < step; i++)
                        {
                            list_new2.Add(pData[i * nOffset]);
                        }

                        // 자르기
                        while (list_new2.Count > MIN)
                        {
                            list_new2.RemoveAt(0);
                        }
                    }
                }
                #endregion MODE_ON
            }
            // 노출되는 영역 카운트
            int draw_count = Math.Min(list_new2.Count, line_x);



            Polyline pline = new Polyline();
            pline.Stroke = stroke;

            GridVis.Children.Add(pline);

            // 그리기
            for (int i = list_new2.Count - draw_count; i < list_new2.Count; i++)
            {
                Int16 val = list_new2[i];
                val = (Int16)Math.Round((val / 65535f * h + (h / 2)));
                // The newest draw_count samples are drawn one per pixel from x = 0, so the newest
                // one ends at x = draw_count.
                int x = i - (list_new2.Count - draw_count);
                pline.Points.Add(new Point(x, val));
            }

            #region volCross
            Line volCross = new Line();
            GridVis.Children.Add(volCross);
            // The centre line continues from the end of the trace to the right edge, and the small
            // inverted-colour bar marks the current end point.
            volCross.X1 = draw_count;
            volCross.X2 = l;
            volCross.Y1 = m;
            volCross.Y2 = m;
            volCross.StrokeThickness = 1;
            volCross.Stroke = line_c;
            #endregion volCross
            #region curLine
            Rectangle curLine = new Rectangle();
            GridVis.Children.Add(curLine);
            curLine.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            curLine.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            curLine.Margin = new Thickness(draw_count, 0, 0, 0);
            curLine.Height = 5;
            curLine.Width = 1;
            curLine.Fill = cut;
            #endregion curLine
        }


        /// <summary>
        /// History for VS_NEW3, holding at most 1000 samples and growing by one per recording tick.
        /// </summary>
        List<Int16> list_new3 = new List<Int16>();

        unsafe void DrawVis_New3(short* pData, int nSize, bool bInit, bool bSizeChanged)
        {
            GridVis.Children.Clear();

            double l = area_vis.ActualWidth;
            double h = area_vis.ActualHeight;
            double m = h / 2;

            // 색
            SolidColorBrush fill = new SolidColorBrush(Color.FromArgb(255, 194, 194, 194));
            SolidColorBrush line_c = new SolidColorBrush(Color.FromArgb(255, 205, 205, 205));
            SolidColorBrush cut = new SolidColorBrush(Color.FromArgb(255, 137, 147, 155));

            // 변수
            int n_draw_count_line = 0, n_draw_count = 0;

            // thick, gap and unit stay 0 in the init state, so the centre line then starts at x =
            // 0 and covers the whole width.
            double thick = 0, gap = 0, unit = 0;



            if (bInit)
            {
                list_new3.Clear();
            }
            else
            {
                thick = 3; gap = 3; unit = thick + gap;
                // Number of 6-pixel bar slots in 70 percent of the width; a width of 400 gives 46
                // bars.
                n_draw_count_line = (int)(l / unit * 0.7);

                int max = 1000;

                if (!bSizeChanged)
                {
                    if ((vm.rec_state == MainWindowViewModel.RECSTATE.STATE_REC) || (vm.bForceVis))
                    {
                        // Only the first sample of each buffer is kept, so this style moves one
                        // bar per tick.
                        list_new3.Add(pData[0]);
                        while (list_new3.Count > max)
                        {
                            list_new3.RemoveAt(0);
                        }
                    }
                }
                n_draw_count = Math.Min(list_new3.Count, n_draw_count_line);




                for (int i = list_new3.Count - n_draw_count; i < list_new3.Count; i++)
                {
                    int val = list_new3[i];
                    val = Math.Abs(val);
                    // 해상도 합성곱
                    int y1 = (32767 - val) * (Int16)(h) / 65535;
                    int y2 = (32767 - (-val)) * (Int16)(h) / 65535;

                    // 세로 새로
                    Line line = new Line();

                    GridVis.Children.Add(line);

                    const double px_gap = 3; const double px_thick = 3;
                    const double unit1 = px_gap + px_thick;
                    const double offset1 = px_thick / 2;
                    int x = i - (list_new3.Count - n_draw_count);

                    // Each bar is centred in its 6-pixel slot, 1.5 pixels from the slot's left
                    // edge.
                    line.X1 = x * unit1 + offset1;
                    line.X2 = x * unit1 + offset1;
                    line.Y1 = y1;
                    line.Y2 = y2;
                    line.StrokeThickness = px_thick;
                    line.Stroke = fill;
                    // A silent sample gives equal ends and so no visible line; it is replaced by a
                    // one-pixel stub just above the centre.
                    if (line.Y1 == line.Y2)
                    {
                        line.Y1 = h / 2;
                        line.Y2 = line.Y1 - 1;
                    }
                }
            }



            #region volCross
            Line volCross = new Line();
            GridVis.Children.Add(volCross);
            volCross.X1 = n_draw_count * unit + thick / 2;
            volCross.X2 = l;
            volCross.Y1 = m;
            volCross.Y2 = m;
            volCross.StrokeThickness = 1;
            volCross.Stroke = line_c;
            #endregion volCross
            #region curLine
            // The head dot is hidden only while stopped, so it stays visible during pause.
            if (vm.rec_state != MainWindowViewModel.RECSTATE.STATE_STOP)
            {
                Ellipse curLine = new Ellipse();
                GridVis.Children.Add(curLine);
                curLine.Width = 6;
                curLine.Height = 6;
                curLine.Fill = cut;
                curLine.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                curLine.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                curLine.Margin = new Thickness(n_draw_count * unit + thick / 2, 0, 0, 0);
            }

            #endregion curLine
        }

        /// <summary>
        /// History for VS_NEW4, filled and trimmed the same way as list_new2 but drawn as vertical
        /// lines.
        /// </summary>
        List<Int16> list_new4 = new List<Int16>();

        unsafe void DrawVis_New4(short* pData, int nSize, bool bInit, bool bSizeChanged)
        {
            GridVis.Children.Clear();

            // 색
            SolidColorBrush line_c = new SolidColorBrush(vm.clrVis);
            byte r = vm.clrVis.R;
            byte g = vm.clrVis.G;
            byte b = vm.clrVis.B;
            r = (byte)(255 - r);
            g = (byte)(255 - g);
            b = (byte)(255 - b);
            SolidColorBrush cut = new SolidColorBrush(Color.FromArgb(255, r, g, b));

            double l = area_vis.ActualWidth;
            double h = area_vis.ActualHeight;
            double m = h / 2;

            int volCross_x = 0;

            if (bInit)
            {
                list_new4.Clear();
            }
            else
            {
                const int nCh = 2;
                const int step = 5;
                int nOffset = (nSize / nCh / step);
                if (nOffset % 2 == 1)
                {
                    nOffset -= 1;
                }

                volCross_x = (int)(l * 0.7);

                const int MIN = 4000;
                #region MODE_ON
                if (!bSizeChanged)
                {
                    if ((vm.rec_state == MainWindowViewModel.RECSTATE.STATE_REC) || (vm.bForceVis))
                    {
                        // 새로 추가
                        for (int i = 0; i < step; i++)
                        {
                            list_new4.Add(pData[i * nOffset]);
                        }

                        // 자르기
                        while (list_new4.Count > MIN)
                        {
                            list_new4.RemoveAt(0);
                        }
                    }
                }
                #endregion MODE_ON
            }

            // 노출되는 영역 카운트
            int nCount = Math.Min(list_new4.Count, volCross_x);

            #region volCross
            Line volCross = new Line();
            // The centre line spans the full width and is added first, so the sample lines are
            // drawn over it.
            GridVis.Children.Add(volCross);
            volCross.X1 = 0;
            volCross.X2 = l;
            volCross.Y1 = m;
            volCross.Y2 = m;
            volCross.StrokeThickness = 1;
            volCross.Stroke = line_c;
            #endregion volCross

            // 그리기
            for (int i = list_new4.Count - nCount; i < list_new4.Count; i++)
            {
                Int16 val = list_new4[i];


                // Each sample becomes a line mirrored about the centre, with its scaled value as
                // the half-length. With h = 100, a sample of 16384 gives 25 and a line from y 75
                // to 25; a negative sample gives the same length with the ends swapped.
                val = (Int16)Math.Round((val / 65535f * h));
                int x = i - (list_new4.Count - nCount);



                Line pline = new Line();
                GridVis.Children.Add(pline);
                pline.X1 = x;
                pline.X2 = x;
                pline.Y1 = m + val;
                pline.Y2 = m - val;
                pline.StrokeThickness = 1;
                pline.Stroke = line_c;
            }

            #region curLine
            Rectangle curLine = new Rectangle();
            GridVis.Children.Add(curLine);
            curLine.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            curLine.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            curLine.Margin = new Thickness(nCount, 0, 0, 0);
            curLine.Height = 5;
            curLine.Width = 1;
            curLine.Fill = cut;
            #endregion curLine
        }
        #endregion new(2016.12.15~)

        /// <summary>
        /// Redraws the whole width as bars 4 pixels thick with a 2-pixel gap, each reading one
        /// sample, so a width of 300 gives 50 bars. The upper bar uses clrVis, and the lower mirror
        /// bar uses the same colour at alpha 64.
        /// </summary>
        unsafe public void DrawVis_Block(short* pData, int nSize, bool bInit)
        {
            // 시각화할 정사각형 그룹(사각형의 개수(픽셀))
            int n_rect_count;
            GridVis.Children.Clear();

            // 색
            SolidColorBrush stroke = new SolidColorBrush(vm.clrVis);
            SolidColorBrush secondStroke = new SolidColorBrush(Color.FromArgb(64, vm.clrVis.R, vm.clrVis.G, vm.clrVis.B));

            // 가로 폭, 세로 폭
            double l = area_vis.ActualWidth;
            double h = area_vis.ActualHeight;


            const double thick = 4;
            const double gap = 2;
            // len 는 정사각형 하나의 가로 길이 한 픽셀 기준, gap은 간격 한 픽셀 기준
            const double unit = thick + gap; //len
            // 반복문에 쓰일거임
            n_rect_count = (int)(l / unit);

            for (int i = 0; i < n_rect_count; i++)
            {
                // 그리기 전에 일시정지 또는 정지 상태일 때 
                if ((vm.rec_state != MainWindowViewModel.RECSTATE.STATE_REC) && (!vm.bForceVis))
                {
                    bInit = true;
                }

                #region drawBar
                int nData_upper = 0;
                int nData_lower = 0;
                if (bInit == false)
                {
                    // The sample index equals the bar's pixel offset, i * 6, so how far into the
                    // buffer the bars reach depends on the width rather than on nSize.
                    int val = pData[(int)(i * unit)];

                    // 상단 막대
                    // 절대값 씌우기
                    val = Math.Abs(val);
                    // 해상도 합성곱
                    // 상단은 0 ~ 중앙
                    nData_upper = val;


                    // 하단 막대
                    // 상단의 반사임
                    nData_lower = -val;
                }




                // 상단 막대
                // 해상도 합성곱
                // inverted
                nData_upper = (32767 - nData_upper) * (Int16)(h) / 65535;
                // 하단 막대
                // 해상도 합성곱
                nData_lower = (32767 - nData_lower) * (Int16)(h) / 65535;

                #region 상단 막대(메인) 영역
                // The magnitude has just been turned into y positions above and below the centre
                // by integer division. With h = 100 and magnitude 16384, the upper bar reaches y
                // 24 and the lower one y 74; in the init state both end at y 49, leaving a
                // one-pixel stub.
                Line line1 = new Line();
                // 그리기 두께
                line1.StrokeThickness = thick;
                // 그리기 섹상
                line1.Stroke = stroke;
                // 그리기 위치(상대) 세로 중간값을 기준 stroke_thickness/2 만큼 이동한 중간에 그리기
                line1.X1 = i * unit + thick / 2;
                line1.X2 = i * unit + thick / 2;
                line1.Y1 = h / 2;
                line1.Y2 = nData_upper;
                #endregion 상단 막대(메인) 영역
                #region 하단 막대(서브) 영역
                Line line2 = new Line();
                // 그리기 두께
                line2.StrokeThickness = thick;
                // 그리기 섹상
                line2.Stroke = secondStroke;
                // 그리기 위치(상대) 세로 중간값을 기준 stroke_thickness/2 만큼 이동한 중간에 그리기
                line2.X1 = i * unit + thick / 2;
                line2.X2 = i * unit + thick / 2;
                line2.Y1 = h / 2;
                line2.Y2 = nData_lower;
                #endregion 하단 막대(서브) 영역
                #endregion drawBar

                GridVis.Children.Add(line1);
                GridVis.Children.Add(line2);
            }

        }

        public void DrawVis_None(bool bInit)
        {
            // Acts only on the init draw, so the cleared grid and the shown vis_none element stay
            // as they are on later ticks.
            if (bInit) { GridVis.Children.Clear(); vis_none.Visibility = Visibility.Visible; }
        }

        void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passing true tells the history styles to redraw at the new size without adding
            // samples.
            _DrawVis(true);
        }

        private void area_vis_MouseEnter(object sender, MouseEventArgs e)
        {
            // Fades the popup in over 0.2 s, starting from its current opacity because no From
            // value is set.
            DoubleAnimation da = new DoubleAnimation();
            da.To = 1;
            da.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            Storyboard sb = new Storyboard();
            PropertyPath pp = new PropertyPath(System.Windows.Controls.Canvas.OpacityProperty);
            Storyboard.SetTargetProperty(sb, pp);
            sb.Children.Add(da);
            sb.Begin(popup);
        }

        private void area_vis_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.To = 0;
            da.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            Storyboard sb = new Storyboard();
            PropertyPath pp = new PropertyPath(System.Windows.Controls.Canvas.OpacityProperty);
            Storyboard.SetTargetProperty(sb, pp);
            sb.Children.Add(da);
            sb.Begin(popup);
        }



        private void Button_VisPrev(object sender, RoutedEventArgs e)
        {
            SetVisStyleNext(true);
        }

        private void Button_VisNext(object sender, RoutedEventArgs e)
        {
            SetVisStyleNext(false);
        }

        public void SetMuteState(bool b)
        {
            // The mute overlay is shown only while not stopped and b is true; when stopped it
            // stays hidden whatever b is.
            Visibility vis = System.Windows.Visibility.Hidden;

            if (vm.rec_state != MainWindowViewModel.RECSTATE.STATE_STOP)
            {
                vis = b ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }

            vis_overlay.Visibility = vis;
        }
    }
}
