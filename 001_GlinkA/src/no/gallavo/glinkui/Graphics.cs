/*
 * Renders a character grid into an off-screen ARGB bitmap and draws that bitmap onto an Android
 * view, scaled, panned and topped with a translucent status strip. initScreenImage picks a
 * typeface and calls setCellsize to derive the cell width and height, capped by the GL maximum
 * texture size, then allocates the bitmap that the Draw* helpers paint through canvasMem. Touch
 * input goes to a scale detector, a gesture detector and a manual pan model. PanX/PanY hold the
 * committed offset and touchStart/lastTouch hold the drag in progress; OnDraw combines them into
 * DrawOffsetX/Y, which taps use to map back to cells. The first OnSizeChanged sets Initialized,
 * and RequestRefresh does nothing before that.
 */
using System;
using System.Text;
using Glink.Internal;
using Android.Content;
using Android.Graphics;
using Android.Opengl;
using Android.Views;


namespace no.gallavo.glinkui {

    public class Graphics : View {

        /// <summary>
        /// Source of config, assets, the UI thread and the key and cursor callbacks; every config
        /// value is read through rootController.glinkControl.glmain.config.
        /// </summary>
        private GlinkI.GlinkIViewController rootController;

        /// <summary>
        /// Grid size last applied by setCellsize; together with CharWidth/CharHeight it gives the
        /// content size.
        /// </summary>
        private int screenCols;
        private int screenRows;
        /// <summary>
        /// Cursor cell set through SetCursorPosition; a negative column makes ensureCursorVisible
        /// do nothing.
        /// </summary>
        internal int CursorColumn;

        internal int CursorRow;

        private TypefaceStyle oldFontStyle;
        /// <summary>
        /// Requested size as passed to setCellsize; any negative value selects the base size
        /// curMinFSize, and -2 also makes viewReset and OnSizeChanged fit the grid to the view.
        /// </summary>
        internal int FontSize;

        private int screenFontStyle;

        private int screenScrColor;

        /// <summary>
        /// Extra pixel rows per cell copied from config extraPixelsY; checkImageSize compares
        /// against it to detect a change.
        /// </summary>
        private int charSpacingTotalY;

        /// <summary>
        /// Positive ascent (Paint.Ascent negated) plus one pixel; text baselines sit at cell top +
        /// Ascent.
        /// </summary>
        internal float Ascent;

        internal float Descent;

        internal float CharWidth;

        internal float MarginX;

        internal float MarginY;

        /// <summary>
        /// Assigned the same Paint object as screenPaint in setCellsize, so colour and alpha set
        /// for the status strip also stay on the paint used for grid drawing.
        /// </summary>
        private Paint statusPaint;

        /// <summary>
        /// Text size after the texture-limit shrink; SetTextScale multiplies it.
        /// </summary>
        internal float BaseTextSize;

        private ScaleGestureDetector scaleDetector;

        private ScaleListener scaleListener;

        private GestureDetector glinkGestureDetector;

        private GestureListener glinkOnGestureListener;

        internal float ViewWidth;

        internal float ViewHeight;

        /// <summary>
        /// Bitmap size multiplied by the current scale, recomputed by setScreenScaleLimits.
        /// </summary>
        internal float ContentWidth;

        internal float ContentHeight;

        /// <summary>
        /// When positive, the content is smaller than the view and OnDraw places it at this fixed
        /// offset, ignoring pan and drag.
        /// </summary>
        internal float FixedOffsetY;

        internal float FixedOffsetX;

        /// <summary>
        /// Committed pan offset; the clamping in OnTouchEvent and adjustAfterSizeChange keeps it at
        /// or below zero.
        /// </summary>
        internal float PanX;

        internal float PanY;

        /// <summary>
        /// Drag origin; OnDraw adds lastTouch - touchStart to Pan, and the next Down folds that
        /// delta into Pan.
        /// </summary>
        internal float touchStartX;

        internal float touchStartY;

        internal float lastTouchX;

        internal float lastTouchY;

        /// <summary>
        /// Offset used by the latest OnDraw; tap-to-cell mapping and scrollToPosition read it as
        /// the current position.
        /// </summary>
        internal float DrawOffsetX;

        internal float DrawOffsetY;

        internal bool Initialized;

        private const string WidthSample = "WWWWWWWWWW";

        /// <summary>
        /// Canvas bound to screenImage; every Draw* helper paints into the bitmap, not the view.
        /// </summary>
        private Canvas canvasMem;

        /// <summary>
        /// Set once a Move passes the 100 ms threshold; it makes the following Up not count as a
        /// tap and stops ensureCursorVisible from moving the view.
        /// </summary>
        private bool scrollDownAction;

        /// <summary>
        /// True from the first Move of a pinch until the Up, which then calls
        /// adjustAfterSizeChange.
        /// </summary>
        private bool scaling;

        internal string CursorText;

        internal bool UseWhiteCursor;

        private bool oldPortraitMode;

        /// <summary>
        /// Off-screen bitmap holding the whole grid; OnDraw draws nothing while it is null.
        /// </summary>
        private Bitmap screenImage;

        private string screenFN = string.Empty;

        /// <summary>
        /// Base text size worked out once from the window size on the first setCellsize; -1 means
        /// not yet computed.
        /// </summary>
        private int curMinFSize = -1;

        /// <summary>
        /// Cell height in pixels; after setCellsize it includes ascent, descent and extraPixelsY.
        /// </summary>
        internal float CharHeight = 16f;

        private Paint screenPaint = new Paint();

        /// <summary>
        /// On-screen scale of the bitmap; ZoomBy keeps it within 0.3..8.
        /// </summary>
        internal float ContentScaleX = 1f;

        internal float ContentScaleY = 1f;

        /// <summary>
        /// Ratio of the requested char height to the height after shrinking for the texture limit,
        /// e.g. 40 shrunk to 32 gives 1.25; viewReset uses it when FontSize is not -2.
        /// </summary>
        internal float DefaultScale = 1f;

        /// <summary>
        /// Largest bitmap side in pixels, from the GL maximum texture size or 2048.
        /// </summary>
        private int cellLimits = 2048;

        /// <summary>
        /// One eightieth of the longer visible side, set in detectOrientation.
        /// </summary>
        private float disableOutsideShadowSize = 1f;

        /// <summary>
        /// One-element buffer reused by DrawSingleChar to avoid an allocation per character.
        /// </summary>
        private short[] singleChar = new short[1];

        /// <summary>
        /// Sets up the detectors, orientation and texture limit; the bitmap is only created later
        /// by initScreenImage.
        /// </summary>
        public Graphics(GlinkI.GlinkIViewController rootController): base(rootController) {
            this.rootController = rootController;

            Focusable = true;
            FocusableInTouchMode = true;
            scaleListener = new ScaleListener(this);
            this.scaleDetector = new ScaleGestureDetector(this.rootController, this.scaleListener);

            glinkOnGestureListener = new GestureListener(this);
            glinkGestureDetector = new GestureDetector(this.rootController, glinkOnGestureListener);

            SetBackgroundColor(Android.Graphics.Color.LightGray);
            detectOrientation();
            this.readCellLimits();
        }

        public static bool memoryWarningReceived = false;

        /// <summary>
        /// Reads GL_MAX_TEXTURE_SIZE into a one-element array.
        /// </summary>
        private void readCellLimits() {
            int[] resultVar = new int[1];
            GLES10.GlGetIntegerv(GLES10.GlMaxTextureSize, resultVar, 0);

            this.cellLimits = resultVar[0];

            // Any result outside 1024..10240, 0 included, falls back to 2048.
            if (!(this.cellLimits >= 1024 && this.cellLimits <= 10240))
                this.cellLimits = 2048;
        }

        /// <summary>
        /// Rebuilds only when the grid, size or spacing differ. If config limits clamp cols or
        /// rows, screenCols never equals the requested value, so this calls initScreenImage every
        /// time, and that method then returns early on the clamped values.
        /// </summary>
        public void checkImageSize(int fSize, int fontStyle, int cols, int rows, int charSpacingY) {
            if (cols != this.screenCols || rows != this.screenRows || fSize != this.FontSize || charSpacingY != this.charSpacingTotalY) {
                this.initScreenImage(fSize, fontStyle, cols, rows, false);
            }
        }

        public void initScreenImage(int fSize, int fontStyle, int cols, int rows, bool printMode) {

            // A limit applies only when it is set above its floor and below the request, e.g.
            // limitX 80 with 132 cols gives 80, while limitX 5 is ignored.
            if (rootController.glinkControl.glmain.config.screen.limitX > 9 && rootController.glinkControl.glmain.config.screen.limitX < cols) {
                cols = rootController.glinkControl.glmain.config.screen.limitX;
            }
            if (rootController.glinkControl.glmain.config.screen.limitY > 5 && rootController.glinkControl.glmain.config.screen.limitY < rows) {
                rows = rootController.glinkControl.glmain.config.screen.limitY;
            }

            // Returns early when font, size, grid, style, colour and spacing all match the current
            // bitmap.
            if (screenFN.Equals(rootController.glinkControl.glmain.config.screen.fontName)
                && fSize == this.FontSize
                && this.screenCols == cols
                && this.screenRows == rows
                && this.screenFontStyle == fontStyle
                && this.screenScrColor == rootController.glinkControl.glmain.config.screen.scrColor
                && this.charSpacingTotalY == rootController.glinkControl.glmain.config.screen.extraPixelsY)

                return;

            // The rebuild condition below leaves out fontStyle and scrColor, so a change in only
            // those records the colour and rebuilds nothing.
            this.screenScrColor = rootController.glinkControl.glmain.config.screen.scrColor;

            if (!screenFN.Equals(rootController.glinkControl.glmain.config.screen.fontName)
                || this.screenCols != cols
                || this.screenRows != rows
                || fSize != this.FontSize
                || this.charSpacingTotalY != rootController.glinkControl.glmain.config.screen.extraPixelsY) {
                // Numeric style 1, 2, 3 map to bold, italic and bold-italic; anything else is
                // normal.
                this.screenFontStyle = fontStyle;
                if (fontStyle == 1)
                    this.oldFontStyle = TypefaceStyle.Bold;
                else if (fontStyle == 2)
                    this.oldFontStyle = TypefaceStyle.Italic;
                else if (fontStyle == 3)
                    this.oldFontStyle = TypefaceStyle.BoldItalic;
                else
                    this.oldFontStyle = TypefaceStyle.Normal;

                this.screenFN = rootController.glinkControl.glmain.config.screen.fontName;

                Typeface tf;
                // Names with either string-table prefix load a font file from assets; all others
                // use the system monospace face, the only branch where the style is applied.
                string assetPath = StringTable.GetString2(2021) + screenFN + StringTable.GetString2(2034);
                if (screenFN.StartsWith(StringTable.GetString2(2043)) || screenFN.StartsWith(StringTable.GetString2(2054))) {
                    tf = Typeface.CreateFromAsset(rootController.Assets, assetPath);
                } else {
                    tf = Typeface.Create(Typeface.Monospace, oldFontStyle);
                }
                screenPaint.SetTypeface(tf);
                // If the two sample strings measure different widths, the typeface is replaced by
                // a fixed asset font.
                if (!this.font_w_correct()) {
                    tf = Typeface.CreateFromAsset(rootController.Assets, StringTable.GetString2(2069));
                    Typeface x = this.screenPaint.SetTypeface(tf);
                }
                // Must run before the bitmap size is computed, since it sets CharWidth and
                // CharHeight.
                this.setCellsize(fSize, cols, rows);
                this.MarginX = 1f;
                this.MarginY = 1f;
                // E.g. 80 cols × 9.5 px + 2 = 762 wide, 24 rows × 20 px + (1 + 2) = 483 high; the
                // height term matches setScreenScaleLimits.
                float bw = cols * CharWidth + MarginX * 2;
                float bh = rows * CharHeight + (MarginY + 2);
                // Recycles the old bitmap's native pixels before allocating the new one, then
                // forces a collection.
                if (screenImage != null) {
                    screenImage.Recycle();
                    this.screenImage = null;
                    System.GC.Collect();
                }
                screenImage = Bitmap.CreateBitmap((int)bw, (int)bh, Bitmap.Config.Argb8888);
                canvasMem = new Android.Graphics.Canvas(screenImage);

                // viewReset needs the view size, which is known only after the first
                // OnSizeChanged.
                this.DrawOffsetX = 0;
                this.DrawOffsetY = 0;
                if (Initialized) {
                    this.viewReset();
                }

            }
        }

        private bool font_w_correct() {
            return screenPaint.MeasureText(StringTable.GetString2(2116)) == screenPaint.MeasureText(StringTable.GetString2(2121));
        }

        /// <summary>
        /// Fit-to-view scale leaving 2 px, e.g. ViewWidth 1082 with 80 cols of 13.5 px gives
        /// (1080)/(1080) = 1.0. Handheld mode skips it unless portrait with the iPad flag.
        /// </summary>
        public void detectOrientationEtc() {

            if (rootController.handHelp && !(rootController.portraitMode && GlinkI.GlinkIViewController.iPad)) {
                return;
            }
            ContentScaleX = (ViewWidth - 2) / (CharWidth * screenCols);
            ContentScaleY = (ViewHeight - 2) / (CharHeight * screenRows);

        }

        private void setCellsize(int reqFSize, int reqScreenCols, int reqScreenRows) {

            if (this.curMinFSize < 0) {
                Rect wVisibleRect = new Rect();
                GetWindowVisibleDisplayFrame(wVisibleRect);

                // Integer arithmetic, e.g. a 1080×1920 frame gives 3000 × 39 / 60 = 1950.
                int wMinSize = (wVisibleRect.Width() + wVisibleRect.Height()) * 39 / 60;


                // Raises the size from 15 until eight sample widths at a slightly larger text size
                // exceed wMinSize; if that never happens it stops at 70.
                curMinFSize = 15;
                while (curMinFSize < 70) {
                    this.screenPaint.TextSize = ((curMinFSize > 25) ? curMinFSize + 2 : curMinFSize + 1);
                    float wSz = this.screenPaint.MeasureText(StringTable.GetString2(2126)) * 8;
                    if (wSz > wMinSize) {
                        break;
                    }
                    curMinFSize++;
                }
            }
            if (reqFSize < 0) { // minimum size required
                this.CharHeight = curMinFSize; // char height
            }
            else {
                // Integer scaling relative to 17, e.g. base 30 with reqFSize 20 gives 600 / 17 =
                // 35.
                this.CharHeight = curMinFSize * reqFSize / 17; // char height
            }
            this.screenPaint.TextSize = this.CharHeight;
            // Sample width divided by ten gives the cell width.
            this.CharWidth = this.screenPaint.MeasureText(StringTable.GetString2(2126)) / 10; // char width

            float minCSpace = this.CharHeight;

            // Shrinks the text size one pixel at a time until the grid fits cellLimits on both
            // axes, e.g. 200 cols × 12 px = 2400 > 2048.
            while (CharWidth * reqScreenCols > cellLimits || CharHeight * reqScreenRows > cellLimits) {
                CharHeight--;
                this.screenPaint.TextSize = CharHeight;
                CharWidth = this.screenPaint.MeasureText(StringTable.GetString2(2126)) / 10; // char width
            }

            if (screenCols == 0) {
                screenCols = reqScreenCols;
            }
            // Computed before CharHeight gets ascent, descent and spacing, so it compares text
            // sizes only.
            this.DefaultScale = minCSpace / CharHeight;
            this.screenPaint.TextSize = CharHeight;

            this.BaseTextSize = this.CharHeight;

            this.screenPaint.AntiAlias = true;

            // E.g. ascent -28.1 and descent 7.4 become 29.1 and 8.4; CharHeight = (int)37.5 = 37,
            // and extraPixelsY 2 makes 39.
            this.Ascent = -this.screenPaint.Ascent();
            Descent = this.screenPaint.Descent();

            int tempVar = 1;
            Ascent += tempVar;
            Descent += tempVar;

            this.CharHeight = (int)(Ascent + Descent);

            this.FontSize = reqFSize;
            this.screenCols = reqScreenCols;
            this.screenRows = reqScreenRows;
            this.CharHeight += rootController.glinkControl.glmain.config.screen.extraPixelsY;
            this.charSpacingTotalY = rootController.glinkControl.glmain.config.screen.extraPixelsY;
            this.statusPaint = screenPaint;
        }

        /// <summary>
        /// Portrait when the visible frame is taller than wide; the shadow size uses integer
        /// division by 80.
        /// </summary>
        private void detectOrientation() {
            Rect wVisibleRect = new Rect();
            GetWindowVisibleDisplayFrame(wVisibleRect);

            rootController.portraitMode = oldPortraitMode = wVisibleRect.Height() > wVisibleRect.Width();
            this.disableOutsideShadowSize = oldPortraitMode ? wVisibleRect.Height() / 80 : wVisibleRect.Width() / 80;
        }

        /// <summary>
        /// Recomputes content size and offsets through ZoomBy(1), then clamps the pan so no empty
        /// gap shows past the content. Does nothing before layout.
        /// </summary>
        private void adjustAfterSizeChange(bool isPortraitChange, bool r_strict) {
            if (rootController.graphics.Height == 0 || ViewWidth == 0) {
                return;
            }
            this.ZoomBy(1f);
            // If the content bottom rises above the view bottom, the pan is moved so the bottoms
            // line up, never above 0; e.g. view 1000, content 1200, PanY -300 gives -200.
            if (PanY < 0) {
                if (PanY + ContentHeight < ViewHeight) {
                    PanY = ViewHeight - ContentHeight;
                    if (PanY > 0) PanY = 0;
                }
            }
            else if (PanY > 0) {
                PanY = 0;
            }

            // Positive pan with wide content, or negative pan with narrow content, is reset to 0.
            if (PanX > 0 & ContentWidth > ViewWidth) {
                PanX = 0;
            }
            else if (PanX < 0 & ContentWidth < ViewWidth) {
                PanX = 0;
            }
            // Callers pass true when the width is unchanged and the height shrank.
            if (isPortraitChange)
                ensureCursorVisible();
        }


        /// <summary>
        /// Inverts the OnDraw transform and truncates, e.g. x 250, offset 10, margin 1, width 12,
        /// scale 2: 239 / 12 / 2 = 9.96 → column 9. The row's shadow text is read 1-based from
        /// column 1 over logicalXSize cells.
        /// </summary>
        internal void HandleLongPress(MotionEvent e) {
            int curPosAtWindowX = (int)((e.GetX() - DrawOffsetX - MarginX) / this.CharWidth / this.ContentScaleX);
            int curPosAtWindowY = (int)((e.GetY() - DrawOffsetY - MarginY) / this.CharHeight / this.ContentScaleY);
            string shadowRow = new string(rootController.glinkControl.glmain.screen.getShadowChars(new no.gallavo.glink.ext.Point(1, curPosAtWindowY + 1), rootController.glinkControl.glmain.screen.logicalXSize));

            new GlinkI.LongPressAction(rootController, curPosAtWindowX, curPosAtWindowY, shadowRow);
        }

        /// <summary>
        /// dblTapEnt 1 sends key code 44 and 2 calls popHardKeyboard; any other value resets the
        /// view.
        /// </summary>
        internal void HandleDoubleTap() {
            if (rootController.glinkControl.glmain.config.screen.dblTapEnt == 1) {
                rootController.sendAKey(44);
                return;
            }
            if (rootController.glinkControl.glmain.config.screen.dblTapEnt == 2) {
                rootController.popHardKeyboard();
                return;
            }
            this.viewReset();
        }


        /// <summary>
        /// Multiplies both scales, recomputes content size, then centres narrow content or shifts
        /// the pan by half the growth so the view keeps its centre.
        /// </summary>
        internal void ZoomBy(float scale) {
            this.ContentScaleX *= scale;
            this.ContentScaleY *= scale;

            float oldw = ContentWidth;
            float oldh = ContentHeight;

            setScreenScaleLimits();

            // Narrow content is centred horizontally; short content is pinned 2 px from the top,
            // not centred.
            if (ContentWidth < ViewWidth) {
                FixedOffsetX = (ViewWidth - ContentWidth) / 2;
                PanX = 0;

            }
            else {
                FixedOffsetX = 0;
                // E.g. width 1000 → 1200 with PanX -100 gives -200. Content at the left edge stays
                // there unless a pinch is active.
                if (PanX != 0 || scaling) {
                    PanX -= (ContentWidth - oldw) / 2;
                }


            }
            if (ContentHeight < ViewHeight) {
                FixedOffsetY = 2;
                PanY = 0;


            }
            else {
                FixedOffsetY = 0;
                if (PanY != 0 || scaling) {
                    PanY -= (ContentHeight - oldh) / 2;
                    // Clears the vertical drag delta so OnDraw does not add it on top of the
                    // adjusted pan.
                    touchStartY = lastTouchY = 0;
                }
            }

            if (ContentScaleX < 0.3f)
                ContentScaleX = 0.3f;
            else if (ContentScaleX > 8)
                ContentScaleX = 8;
            if (ContentScaleY < 0.3f)
                ContentScaleY = 0.3f;
            else if (ContentScaleY > 8)
                ContentScaleY = 8;
        }


        /// <summary>
        /// Canvas is already translated and scaled here, so visible-region values are view pixels
        /// divided by the scale, giving bitmap coordinates.
        /// </summary>
        private void drawStatus(Canvas canvasMem) {
            if (CursorText == null || CursorText.Length <= 0) return;

            float left, textX, top, width;
            float textWidth = CursorText.Length * CharWidth;
            // Narrow content: the strip spans the content and the text is centred in it, never
            // left of the margin.
            if (ContentWidth < ViewWidth) {
                left = MarginX;
                width = ContentWidth / ContentScaleX - 2f * MarginX;
                textX = (width - textWidth) / 2f;
                if (textX < left)
                    textX = left;
            }
            else {
                // Wide content: the strip covers the visible slice starting at -DrawOffsetX /
                // scale, trimmed by the margin at whichever content edge is in view.
                left = -DrawOffsetX / ContentScaleX;
                width = ViewWidth / ContentScaleX;
                if (MarginX + DrawOffsetX > 0f)
                    left += MarginX;
                else if (DrawOffsetX + ContentWidth - MarginX < ViewWidth)
                    width -= MarginX;
                textX = left + (ViewWidth - textWidth * ContentScaleX) / 2f / ContentScaleX;
                if (textX < left)
                    textX = left;
            }
            // Below the content when a spare row fits, otherwise on the last visible row.
            if (ContentHeight < ViewHeight - CharHeight)
                top = ContentHeight / ContentScaleY;
            else
                top = (ViewHeight - DrawOffsetY - MarginY) / ContentScaleY - CharHeight;

            // Half-transparent gray background, then opaque white or red text.
            statusPaint.Color = Android.Graphics.Color.Gray;
            statusPaint.Alpha = 128;
            drawStatusRect(canvasMem, left, top, width, CharHeight);
            statusPaint.Alpha = 255;
            statusPaint.Color = UseWhiteCursor ? Android.Graphics.Color.White : Android.Graphics.Color.Red;
            drawStatusText(canvasMem, CursorText.ToCharArray(), textX, top);
        }

        protected override void OnDraw(Canvas canvas) {
            if (screenImage == null) {
                return;
            }

            // Fixed offset when positive; otherwise the committed pan plus the live drag.
            this.DrawOffsetX = FixedOffsetX > 0 ? FixedOffsetX : PanX + lastTouchX - touchStartX;
            this.DrawOffsetY = FixedOffsetY > 0 ? FixedOffsetY : PanY + lastTouchY - touchStartY;

            canvas.Translate(this.DrawOffsetX, this.DrawOffsetY);
            canvas.Scale(ContentScaleX, ContentScaleY);

            canvas.DrawBitmap(screenImage, 0, 0, null);
            drawStatus(canvas);
        }

        /// <summary>
        /// Both detectors see every event before the pan logic; returning true keeps the whole
        /// gesture coming to this view.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e) {

            // Until config is loaded, events are consumed and ignored.
            if (rootController.glinkControl.glmain.config == null) {
                return true;
            }

            scaleDetector.OnTouchEvent(e);
            glinkGestureDetector.OnTouchEvent(e);

            var action = e.Action & MotionEventActions.Mask;


            switch (action) {
            case MotionEventActions.Move:
                // Moves within 100 ms of the down are ignored, so a slightly shaky tap still
                // counts as a tap.
                if (e.DownTime + 100 > e.EventTime) {
                    break;
                }
                scrollDownAction = true;
                // During a pinch the drag state is zeroed so the pinch does not also pan.
                if (scaling || scaleDetector.IsInProgress) {
                    touchStartX = lastTouchX = 0;
                    touchStartY = lastTouchY = 0;
                    scaling = true;
                    break;
                }
                // Dragging left past the right edge moves touchStart so PanX + lastTouchX -
                // touchStartX equals ViewWidth - ContentWidth, which pins the right edge.
                if (e.GetX() < lastTouchX && (PanX + e.GetX() - touchStartX + ContentWidth) < ViewWidth) {
                    lastTouchX = e.GetX();
                    touchStartX = PanX + lastTouchX + ContentWidth - ViewWidth;
                }
                else if (e.GetX() > lastTouchX && (PanX + e.GetX() - touchStartX) > 0) {
                    touchStartX = e.GetX();
                    PanX = 0;
                }
                if (e.GetY() < lastTouchY && (PanY + e.GetY() - touchStartY + ContentHeight) < ViewHeight) {
                    lastTouchY = e.GetY();
                    touchStartY = PanY + lastTouchY + ContentHeight - ViewHeight;
                }
                else if (e.GetY() > lastTouchY && (PanY + e.GetY() - touchStartY) > 0) {
                    touchStartY = e.GetY();
                    PanY = 0;
                }
                lastTouchX = e.GetX();
                lastTouchY = e.GetY();

                Invalidate();
                break;
            case MotionEventActions.Down:
                // Folds the previous drag into the committed pan before starting a new one.
                PanX = PanX + lastTouchX - touchStartX;
                PanY = PanY + lastTouchY - touchStartY;

                touchStartX = lastTouchX = e.GetX();

                touchStartY = lastTouchY = e.GetY();

                break;
            case MotionEventActions.Up:
                // Up after a pinch clamps the pan; after a drag it only clears the flag; otherwise
                // it is a tap.
                if (scaling) {
                    scaling = false;
                    scrollDownAction = false;
                    adjustAfterSizeChange(false, true);
                    Invalidate();
                }
                else if (scrollDownAction) {
                    scrollDownAction = false;
                }
                else {
                    // Same inverse mapping as HandleLongPress.
                    int cx = (int)((e.GetX() - DrawOffsetX - MarginX) / this.CharWidth / this.ContentScaleX);
                    int cy = (int)((e.GetY() - DrawOffsetY - MarginY) / this.CharHeight / this.ContentScaleY);

                    // A hotspot takes priority; otherwise the cursor moves. With anywhereOk the
                    // display updates only on success, otherwise the move result is passed on.
                    if (rootController.glinkControl.screen.ActivateHotspot(cx, cy)) {

                    }
                    else if (rootController.glinkControl.glmain.config.emu.anywhereOk) {

                        if (rootController.glinkControl.glmain.emu.cursorSmartMove(cx, cy, !rootController.handHelp, true, false))
                            rootController.cursorUpdatedRemote(true);
                    }
                    else {
                        rootController.cursorUpdatedRemote(rootController.glinkControl.glmain.emu.cursorSmartMove(cx, cy, !rootController.handHelp, false, false));

                    }
                    break;
                }
                break;

            }
            return true;
        }

        /// <summary>
        /// Clears pan and drag, applies fit-to-view (FontSize -2) or DefaultScale, clamps, and
        /// posts Invalidate through RunOnUiThread.
        /// </summary>
        private void viewReset() {

            PanX = 0;
            touchStartX = lastTouchX = 0;
            PanY = 0;
            touchStartY = lastTouchY = 0;
            DrawOffsetX = 0;
            DrawOffsetY = 0;

            if (FontSize == -2) // auto calc  
            {


                ContentScaleX = ContentScaleY = 1;

                detectOrientationEtc();

            }
            else {

                ContentScaleX = ContentScaleY = DefaultScale;
            }
            adjustAfterSizeChange(false, false);
            rootController.RunOnUiThread(new Action(() => {
                Invalidate();
            }));
        }

        /// <summary>
        /// First call marks the view initialized and resets it. A width change clears pan and drag.
        /// In auto-size handheld mode only an orientation change resets the view; other changes
        /// keep the zoom and are clamped.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
            base.OnSizeChanged(w, h, oldw, oldh);

            ViewWidth = w;
            ViewHeight = h;

            if (Initialized) {

                if (w != oldw) {
                    PanX = 0;
                    touchStartX = lastTouchX = 0;
                    PanY = 0;
                    touchStartY = lastTouchY = 0;
                }
                if (FontSize == -2) {
                    if (rootController.handHelp && (!rootController.portraitMode || !GlinkI.GlinkIViewController.iPad)) {
                        if (rootController.portraitMode != oldPortraitMode) {
                            rootController.cursorUpdatedRemote(false);
                            viewReset();
                        }
                        else {
                            adjustAfterSizeChange(w == oldw && h < oldh, false);
                            Invalidate();
                        }
                        oldPortraitMode = rootController.portraitMode;
                        return;
                    }
                    viewReset();
                }
                else {
                    adjustAfterSizeChange(w == oldw && h < oldh, false);
                    Invalidate();
                }
            }
            else {
                Initialized = true;
                viewReset();
            }
            oldPortraitMode = rootController.portraitMode;
        }

        /// <summary>
        /// Scaled bitmap size; the height adds MarginY + 2, the same as the bitmap height.
        /// </summary>
        private void setScreenScaleLimits() {
            ContentWidth = screenCols * CharWidth * ContentScaleX + MarginX * 2 * ContentScaleX;
            ContentHeight = screenRows * CharHeight * ContentScaleY + (MarginY + 2) * ContentScaleY;
        }

        /// <summary>
        /// Width of ten repetitions of one character under the current paint, divided by ten.
        /// </summary>
        internal float MeasureCharWidth() {
            int template10 = 10;
            StringBuilder blankspax = new StringBuilder(string.Empty, template10);
            for (int i = 0; i < template10; i++) blankspax.Append('\u8140');

            return this.screenPaint.MeasureText(blankspax.ToString()) / template10;

        }

        internal float GetDefaultTextSize() {
            return 16;
        }

        /// <summary>
        /// Multiplies BaseTextSize by an integer; changes screenPaint and so statusPaint.
        /// </summary>
        internal void SetTextScale(int scale) {
            this.screenPaint.TextSize = this.BaseTextSize * scale;
        }

        /// <summary>
        /// Requests a view refresh only when PaintScreen reports it drew something.
        /// </summary>
        internal void RefreshFor(TerminalScreen sl, bool followCursor) {
            if (sl.PaintScreen(this)) {
                RequestRefresh(followCursor);
            }
        }

        /// <summary>
        /// Ignored before first layout; optionally scrolls to the cursor, then invalidates on the
        /// UI thread.
        /// </summary>
        internal void RequestRefresh(bool followCursor) {
            if (!this.Initialized)
                return;
            if (followCursor) {
                ensureCursorVisible();
            }
            rootController.RunOnUiThread(new Action(() => {
                Invalidate();
            }));
        }

        /// <summary>
        /// Skipped while the user drags so the view is not pulled away mid gesture.
        /// </summary>
        private void ensureCursorVisible() {
            if (CursorColumn < 0 || scrollDownAction)
                return;
            scrollToPosition(CursorColumn * CharWidth, CursorRow * CharHeight, false);
        }

        /// <summary>
        /// Unscaled bitmap coordinates in, pan out. Left of view: pan leaves a 3-column margin.
        /// Within 2 columns of the right edge: the point is placed 14 columns from it, e.g. view
        /// 1000, width 10, scale 1, offset 0, x 995 &gt; 980 gives -(995 - 1000 + 140) = -135. Both
        /// are clamped to the content.
        /// </summary>
        private void scrollToPosition(float x, float y, bool keepTouch) {
            float newPanX = DrawOffsetX;
            float newPanY = DrawOffsetY;
            int rowsMargin = keepTouch ? 1 : 2;
            x *= ContentScaleX;
            y *= ContentScaleY;
            if (x < -DrawOffsetX) {
                newPanX = -(x - 3f * CharWidth * ContentScaleX);
                if (newPanX > 0)
                    newPanX = 0;
            }
            else if (x > -DrawOffsetX + ViewWidth - 2f * CharWidth * ContentScaleX) {
                newPanX = -(x - ViewWidth + CharWidth * 14f * ContentScaleX);
                if (-newPanX > ContentWidth - ViewWidth)
                    newPanX = -(ContentWidth - ViewWidth);
            }
            if (y < -DrawOffsetY) {
                newPanY = -(y - rowsMargin * CharHeight * ContentScaleY);
                if (newPanY > 0)
                    newPanY = 0;
            }
            else if (y > -DrawOffsetY + ViewHeight - 2f * CharHeight * ContentScaleY) {
                newPanY = -(y - ViewHeight + rowsMargin * CharHeight * ContentScaleY);
                if (-newPanY > ContentHeight - ViewHeight)
                    newPanY = -(ContentHeight - ViewHeight);
            }
            // Updates the pan only when it changes; unless keepTouch, the drag delta is cleared so
            // OnDraw uses the new pan alone.
            if (newPanX != DrawOffsetX || newPanY != DrawOffsetY) {
                if (!keepTouch) {
                    lastTouchX = touchStartX = lastTouchY = touchStartY = 0;
                }
                PanX = newPanX;
                PanY = newPanY;
            }
        }

        /// <summary>
        /// Callers already add MarginX to x, so only MarginY is added here.
        /// </summary>
        private void drawStatusRect(Canvas canvasMem, float x, float y, float width, float height) {
            RectF rect = new RectF(x, MarginY + y, x + width, MarginY + y + height);
            canvasMem.DrawRect(rect, statusPaint);
        }

        private void drawStatusText(Canvas canvasMem, char[] chars, float x, float y) {
            canvasMem.DrawText(chars, 0, chars.Length, x, MarginY + y + Ascent, statusPaint);
        }

        /// <summary>
        /// Grid coordinates shifted by the bitmap margins.
        /// </summary>
        internal void DrawFilledRect(float x, float y, float width, float height) {
            RectF rect = new RectF(MarginX + x, MarginY + y, MarginX + x + width, MarginY + y + height);
            canvasMem.DrawRect(rect, screenPaint);
        }

        internal void DrawGridLine(float x1, float y1, float x2, float y2) {
            canvasMem.DrawLine(MarginX + x1, MarginY + y1, MarginX + x2, MarginY + y2, screenPaint);
        }

        /// <summary>
        /// y is the cell top; the baseline is placed Ascent below it.
        /// </summary>
        private void drawCharRow(char[] chars, float x, float y) {
            canvasMem.DrawText(chars, 0, chars.Length, MarginX + x, MarginY + y + Ascent, screenPaint);
        }

        internal void DrawShortRow(short[] codes, float x, float y) {
            char[] chars = new char[codes.Length];
            for (int i = 0; i < codes.Length; i++) {
                chars[i] = (char)codes[i];
            }
            drawCharRow(chars, x, y);
        }

        /// <summary>
        /// Code is truncated to 16 bits in the shared one-element buffer.
        /// </summary>
        internal void DrawSingleChar(int code, float x, float y) {
            singleChar[0] = (short)code;
            DrawShortRow(singleChar, x, y);
        }

        internal void SetCursorPosition(int x, int y) {
            CursorColumn = x;
            CursorRow = y;
        }

        internal void SetTextColor(no.gallavo.glink.ext.Color color) {
            screenPaint.Color = new Android.Graphics.Color(color.ToArgb());
        }

        /// <summary>
        /// Looks up the clipboard service by a string-table name; the getter returns null and the
        /// setter does nothing if the service is missing.
        /// </summary>
        internal virtual string ClipboardText {
            get {
                Android.Content.ClipboardManager clipboard = (Android.Content.ClipboardManager)rootController.GetSystemService(StringTable.GetString2(2147));
                if (clipboard != null) {
                    return clipboard.Text;
                }
                return null;
            }
            set {
                Android.Content.ClipboardManager clipboard = (Android.Content.ClipboardManager)rootController.GetSystemService(StringTable.GetString2(2147));
                if (clipboard != null) {
                    clipboard.Text = value;
                }
            }
        }

        internal virtual string PlaceholderText {
            get {
                return string.Empty;
            }
        }

        /// <summary>
        /// Internal help starts the WebHelp activity with the URL and config name as extras;
        /// otherwise an intent with a string-table action and the parsed URI. Start failures are
        /// shown as a status message.
        /// </summary>
        internal void OpenLink(string url, bool internalHelp) {
            Intent intent;
            if (internalHelp) {
                intent = new Intent(rootController, typeof(GlinkI.WebHelp));
                intent.PutExtra(StringTable.GetString2(312), url);
                intent.PutExtra(StringTable.GetString2(1323), rootController.glinkControl.glmain.config.getName());
            }
            else {
                intent = new Intent(StringTable.GetString2(86), Android.Net.Uri.Parse(url));
            }
            try {
                rootController.StartActivity(intent);
            }
            catch (System.Exception ex) {
                rootController.statusMsg(ex.Message, false);
            }
        }

        internal void RefreshScreen() {
            rootController.glinkControl.screen.repaint(0);
        }

        /// <summary>
        /// Logs the key when debugging and key logging are on; the controller handles it first, and
        /// true consumes it.
        /// </summary>
        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e) {
            if (rootController.logKeyEvents && rootController.glinkControl.glmain.isDebugging()) {
                rootController.glinkControl.glmain.debug.commsMessage(StringTable.GetString2(1799) + e.ToString());
            }
            if (rootController.handleKeyPreIme(keyCode, e)) {
                return true;
            }
            return base.OnKeyPreIme(keyCode, e);
        }
    }
}
