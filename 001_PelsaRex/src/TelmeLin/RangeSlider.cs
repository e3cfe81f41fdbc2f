/*
 * Draws and drives a horizontal control with two knobs that mark a range. The selection is held as
 * two fractions of the view width, from 0 to 1, and Start, End and Length map them onto MinValue
 * to MaxValue, so changing those bounds changes the reported values without moving the knobs.
 * DrawRect paints a thin background bar, the filled span between the two fractions and two knobs
 * whose frames are clamped inside the view; the gradients and the knob shadow are built lazily and
 * cached in fields. MouseDown decides which knob a gesture moves, and MouseDragged passes each
 * position to UpdateForClick. UpdateForClick clamps the position, can snap it to integers, keeps
 * start at or before end, requests a redraw and raises OnControlChanged.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace TelmeLin
{
    //-----------------------------------------------------------------

    /// <summary>
    /// Range slider.
    /// </summary>
    public partial class RangeSlider : NSView
    {
        //-----------------------------------------------------------------

        public enum RangeSliderColorStyle {
            yellow,
            aqua,
        }

        public enum RangeSliderKnobStyle {
            square,
            circular,
        }
        
        public enum DraggedSlider {
            start,
            end,
        }

        /// <summary>
        /// Raised only from UpdateForClick, so it fires after mouse-driven moves but not when Start
        /// or End are set in code.
        /// </summary>
        public event EventHandler OnControlChanged;

        //-----------------------------------------------------------------

        public struct SelectionRange
        {
            /// <summary>
            /// Both fields are fractions of the value range, normally from 0 to 1, not values in
            /// MinValue to MaxValue units.
            /// </summary>
            public double start;
            public double end;

            /// <summary>
            /// Lets a bare number stand for a range that starts at zero; for example, assigning 1
            /// gives start 0 and end 1, the whole bar.
            /// </summary>
            public static implicit operator SelectionRange(double endIni)
            {
                return new SelectionRange() {
                    start = 0,
                    end = endIni,
                };
            }
        }

        /// <summary>
        /// When this is false, a click that hits neither knob leaves no knob selected, so the drag
        /// that follows moves nothing.
        /// </summary>
        public bool AllowClicksOnBarToMoveSliders { get; set; }

        //-----------------------------------------------------------------

        NSShadow _sliderShadow;
        /// <summary>
        /// Cached fill for the selected span; DrawRect builds it when it is null, and setting
        /// Enabled rebuilds it.
        /// </summary>
        NSGradient barFillGradient;
        NSGradient _sliderGradient;
        NSGradient _barBackgroundGradient;

        public bool Enabled {
            get {
                return this.enabled;
            }
            set {
                enabled = value;

                // The fill is rebuilt here because a disabled control draws desaturated colors,
                // and the cached gradient would otherwise keep the old look.
                this.recreateBarFillGradient();
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        NSColor barStrokeColor { get { return NSColor.White.ColorWithAlphaComponent(0.24f); } }
        NSGradient sliderGradient {
            get {
                if (_sliderGradient != null) {
                    return _sliderGradient;
                }

                // Both stops use the same color, so the knobs are painted in one flat tone.
                var topColor = NSColor.FromGamma22White(0.99f, 1);
                var bottomColor = NSColor.FromGamma22White(0.99f, 1);
                _sliderGradient = new NSGradient(topColor, bottomColor);
                
                return _sliderGradient;
            }
        }

        NSGradient barBackgroundGradient{ 
            get {
                if (_barBackgroundGradient != null) {
                    return _barBackgroundGradient;
                }

                var topColor = NSColor.FromRgba(255,255,255,0.24f);
                var bottomColor = NSColor.FromRgba(255,255,255,0.24f);
                _barBackgroundGradient = new NSGradient(topColor, bottomColor);
                
                return _barBackgroundGradient;
            }
        }


        void recreateBarFillGradient()
        {
            barFillGradient = createBarFillGradientBasedOnCurrentStyle();
        }

        NSGradient createBarFillGradientBasedOnCurrentStyle()
        {
            NSColor bottom, top;

            // Every style other than yellow takes the aqua colors.
            if (ColorStyle == RangeSliderColorStyle.yellow) {
                top = NSColor.FromRgb(1f, 1f, 0f).ColorWithAlphaComponent(1);
                bottom = NSColor.FromRgb(1, 196/255.0f, 0).ColorWithAlphaComponent(1);
            } else {
                top = NSColor.FromRgb(76/255.0f, 187/255.0f, 252/255.0f).ColorWithAlphaComponent(1);
                bottom = NSColor.FromRgb(20/255.0f, 133/255.0f, 243/255.0f).ColorWithAlphaComponent(1);
            }

            if (this.Enabled == false) {
                // This multiplies the saturation by 0.65; for example, a fully saturated color
                // drops to 0.65 saturation while keeping its hue and brightness.
                top = this.colorByDesaturating(top, disabledControlDimmingRatio);
                bottom = this.colorByDesaturating(bottom, disabledControlDimmingRatio);
            }

            // The method stores the new gradient in the cache field as well as returning it.
            barFillGradient = new NSGradient(top, bottom);

            return barFillGradient;
        }

        NSColor barFillStrokeColor {
            get {
                NSColor strokeColor;

                if (ColorStyle == RangeSliderColorStyle.yellow) {
                    strokeColor = NSColor.FromRgb(1, 170/255.0f, 16/255.0f).ColorWithAlphaComponent(0.7f);
                } else {
                    strokeColor = NSColor.FromRgb(12/255.0f, 118/255.0f, 227/255.0f).ColorWithAlphaComponent(0.7f);
                }

                return strokeColor;
            }
        }

        NSShadow sliderShadow()
        {
            if (_sliderShadow != null) {
                return _sliderShadow;
            }

            // The knob shadow is offset 2 points right and 2 points along negative y, and it is
            // white at 12% opacity.
            var offset = new CGSize(2, -2);
            var radius = 2;
            var color = NSColor.White.ColorWithAlphaComponent(0.12f);
            _sliderShadow = new NSShadow() {
                ShadowOffset = offset,
                ShadowBlurRadius = radius,
                ShadowColor = color,
            };

            return _sliderShadow;
        }

        //-----------------------------------------------------------------

        float verticalGradientDegrees = -90;
        float verticalShadowPadding = 4;

        float sliderWidth {
            get {
                // A circular knob is as wide as it is tall, so it draws as a circle. For example,
                // a view 20 high gives a knob 15 wide; square knobs are always 8 wide.
                if (KnobStyle == RangeSliderKnobStyle.circular) {
                    return (float)(this.Bounds.Height - 5);
                } else {
                    return 8;
                }
            }
        }

        float sliderHeight { get { return (float)(this.Bounds.Height - 5); } }

        /// <summary>
        /// This is the largest x at which a knob's left edge can sit with the whole knob still
        /// inside the view; for example, a width of 200 with a 15-wide knob gives 185.
        /// </summary>
        float MaxSliderX { get { return (float)this.Bounds.Width - this.sliderWidth; } }
        float disabledControlDimmingRatio = 0.65f;

        //-----------------------------------------------------------------

        RangeSliderColorStyle colorStyle = RangeSliderColorStyle.aqua;
        /// <summary>
        /// The implicit conversion turns this into start 0 and end 1, so a new slider selects the
        /// full range.
        /// </summary>
        SelectionRange selection = 1;
        bool enabled = true;
        RangeSliderKnobStyle knobStyle = RangeSliderKnobStyle.circular;
        double maxValue = 100;
        double minValue;

        //-----------------------------------------------------------------

        public double MinValue {
            get {
                return minValue;
            }
            set {
                this.minValue = value;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        public double MaxValue {
            get {
                return maxValue;
            }
            set {
                this.maxValue = value;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        public double Start {
            get {
                // The fraction is mapped back onto the value range. For example, start 0.25 with a
                // range of 20 to 100 gives 0.25 × 80 + 20 = 40.
                return (selection.start * (maxValue - minValue)) + minValue;
            }
            set {
                // This assumes MaxValue differs from MinValue. The value is not clamped, so a
                // value outside the range gives a fraction outside 0 to 1.
                double selectionStartNormalized = (value - minValue) / (maxValue - minValue);
                selection.start = selectionStartNormalized;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        public double End {
            get {
                return (selection.end * (maxValue - minValue)) + minValue;
            }
            set {
                double selectionEndNormalized = (value - minValue) / (maxValue - minValue);
                selection.end = selectionEndNormalized;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        public bool SnapsToIntegers { get; set; }
        public bool InclusiveLengthForSnapTo { get; set; }
        public double Length {
            get {
                // The span in value units, plus 1 when snapping and inclusive length are both on.
                // For example, range 0 to 10 with fractions 0.2 and 0.5 gives 3, or 4 when both
                // endpoints are counted.
                return (selection.end - selection.start) * (maxValue - minValue) + ((SnapsToIntegers && InclusiveLengthForSnapTo == true) ? 1 : 0);
            }
        }

        public RangeSliderColorStyle ColorStyle {
            get {
                return colorStyle;
            }
            set {
                this.colorStyle = value;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        public RangeSliderKnobStyle KnobStyle {
            get {
                return knobStyle;
            }
            set {
                this.knobStyle = value;
                this.SetNeedsDisplayInRect(Bounds);
            }
        }

        //-----------------------------------------------------------------

        public override void Layout()
        {
            base.Layout();
        }

        //-----------------------------------------------------------------

        public RangeSlider(IntPtr handle) : base(handle)
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            var viewWidth = this.Bounds.Width;
            var viewHeight = this.Bounds.Height;
            double barHeight = Math.Round((viewHeight - this.verticalShadowPadding) * (1 / 1.5f));
            barHeight = 3;
            // This centers the bar vertically; for example, a view 20 high with a bar 3 high gives
            // floor(8.5) = 8.
            double barY = Math.Floor((viewHeight - barHeight) / 2.0f);
            var startSliderFrame = this.FrameForStartSlider();
            var endSliderFrame = FrameForEndSlider();
            var barFrame = this.crispLineRect(new CGRect(0, barY, viewWidth, barHeight));
            // The span uses the full view width, so its ends sit under the knob centers except
            // near the edges, where the knob frames are clamped.
            var selectionFrame = this.crispLineRect(new CGRect(selection.start * viewWidth, barY, viewWidth * (selection.end - selection.start), barHeight));
            var barRadius = barHeight / 3.0f;
            bool isSquareKnobs = this.KnobStyle == RangeSliderKnobStyle.square;
            var barBackground = NSBezierPath.FromRoundedRect(barFrame, (float)barRadius, (float)barRadius);
            var barSelection = NSBezierPath.FromRoundedRect(selectionFrame, (float)barRadius, (float)barRadius);
            var startSlider = isSquareKnobs ? NSBezierPath.FromRoundedRect(startSliderFrame, 2, 2) : NSBezierPath.FromOvalInRect(startSliderFrame);
            var endSlider = isSquareKnobs ? NSBezierPath.FromRoundedRect(endSliderFrame, 2, 2) : NSBezierPath.FromOvalInRect(endSliderFrame);

            // The background is painted first so that the selected span and the knobs are drawn on
            // top of it.
            barBackgroundGradient.DrawInBezierPath(barBackground, -verticalGradientDegrees);

            // A span whose floored width is 0, such as equal start and end or a span under one
            // point wide, gets no fill and no outline.
            if (selectionFrame.Width > 0) {
                if (barFillGradient == null) {
                    barFillGradient = this.createBarFillGradientBasedOnCurrentStyle();
                }
                barFillGradient.DrawInBezierPath(barSelection, verticalGradientDegrees);
                this.barFillStrokeColor.SetStroke();
                barSelection.Stroke();
            }
            
            this.barStrokeColor.SetStroke();
            barBackground.Stroke();

            var shadow = this._sliderShadow ?? this.sliderShadow();

            // Saving and restoring the graphics state limits the shadow to the white knob fills,
            // so the gradients and strokes that follow are drawn without it.
            NSGraphicsContext.GlobalSaveGraphicsState();

            shadow.Set();
            NSColor.White.Set();
            startSlider.Fill();
            endSlider.Fill();

            NSGraphicsContext.GlobalRestoreGraphicsState();

            // The end knob is drawn before the start knob, so when the two overlap the start knob
            // appears on top.
            this.sliderGradient.DrawInBezierPath(endSlider, verticalGradientDegrees);
            endSlider.Stroke();
            
            this.sliderGradient.DrawInBezierPath(startSlider, verticalGradientDegrees);
            startSlider.Stroke();
        }
        
        /// <summary>
        /// Floors the rectangle and then shifts its origin by half a point, so one-point strokes
        /// line up with the point grid. For example, (10.7, 3.2, 50.9, 3) becomes (10.5, 3.5, 50,
        /// 3).
        /// </summary>
        CGRect crispLineRect(CGRect rect)
        {
            var retval = new CGRect(Math.Floor(rect.X), Math.Floor(rect.Y), Math.Floor(rect.Size.Width), Math.Floor(rect.Size.Height));
            retval.X += 0.5f;
            retval.Y += 0.5f;

            return retval;
        }

        CGRect FrameForStartSlider()
        {
            // The knob is centered on the start fraction and clamped inside the view. For example,
            // start 0 with a knob 15 wide gives −7.5, which is clamped to 0.
            double leftPosition = Math.Max(selection.start * Bounds.Width - sliderWidth / 2, 0);

            leftPosition = Math.Min(leftPosition, MaxSliderX);

            return this.crispLineRect(new CGRect(leftPosition, (Bounds.Height - sliderHeight) / 2, sliderWidth, sliderHeight));
        }

        CGRect FrameForEndSlider()
        {
            var aRect = Bounds;
            var selectionEnd = selection.end * aRect.Width;
            selectionEnd -= sliderWidth / 2;

            // Same centering and clamping as the start knob; for example, end 1 in a view 200 wide
            // gives 192.5, which is limited to MaxSliderX, 185.
            selectionEnd = Math.Min(selectionEnd, MaxSliderX);
            selectionEnd = Math.Max(selectionEnd, 0);

            return this.crispLineRect(new CGRect(selectionEnd, (Bounds.Height - sliderHeight) / 2, sliderWidth, sliderHeight));
        }

        /// <summary>
        /// Remembers which knob the current gesture moves; it is set in MouseDown and read on every
        /// drag, and null means no knob is selected.
        /// </summary>
        DraggedSlider? currentSliderDragging;

        public override void MouseDown(NSEvent theEvent)
        {
            if (!enabled) {
                // A disabled control hands clicks to the base class, so they are not handled here.
                base.MouseDown(theEvent);
                return;
            }

            var mouseLocation = theEvent.LocationInWindow;

            // The knob frames are converted to the window content view so they can be compared
            // with the click location, which is in window coordinates.
            var viewMouseLocation = this.ConvertRectToView(this.FrameForStartSlider(), Window.ContentView);
            var viewEndMouseLocation = this.ConvertRectToView(this.FrameForEndSlider(), Window.ContentView);

            // The start knob is tested first, so when the knobs overlap a click on them grabs the
            // start knob.
            if (this.IsMouseInRect (mouseLocation, viewMouseLocation)) {
                currentSliderDragging = DraggedSlider.start;
            } else if (this.IsMouseInRect (mouseLocation, viewEndMouseLocation)) {
                currentSliderDragging = DraggedSlider.end;
            } else {
                if (AllowClicksOnBarToMoveSliders) {
                    var startMidX = NSMidX(viewMouseLocation);
                    var endMidX = NSMidX(viewEndMouseLocation);
                    var startDist = Math.Abs(startMidX - mouseLocation.X);
                    var endDist = Math.Abs(endMidX - mouseLocation.X);
                    
                    // The knob whose center is closer to the click is chosen, and a tie goes to
                    // the end knob.
                    var draggingSlider = startDist < endDist ? DraggedSlider.start : DraggedSlider.end;
                    this.currentSliderDragging = draggingSlider;

                    // A click on the bar moves the chosen knob straight away, before any drag.
                    this.UpdateForClick(mouseLocation);
                }else{
                    this.currentSliderDragging = null;
                }
            }
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            // Drags on a disabled control do nothing.
            if (!enabled) {
                return;
            }

            var mouseLocation = theEvent.LocationInWindow;
            this.UpdateForClick(mouseLocation);
        }

        void UpdateForClick(CGPoint point)
        {
            if (!currentSliderDragging.HasValue) {
                return;
            }

            // This is the view's origin in window coordinates, used to turn the window x of the
            // pointer into an x within the view.
            var viewNormalizedX = this.ConvertRectToView(this.Bounds, null).X;

            //Calculate x value between 0.0 and 1.0 (+/- buffer)
            double normalXValue = (point.X - viewNormalizedX) / this.Frame.Width;

            // Positions beyond either end of the view are pinned to 0 or 1.
            normalXValue = Math.Max(Math.Min(1.0f, normalXValue), 0.0f);

            if (this.SnapsToIntegers) {
                var valueLength = this.maxValue - this.minValue;
                // For example, with a range of 0 to 10, the fraction 0.437 becomes round(4.37) /
                // 10 = 0.4.
                normalXValue = Math.Round(normalXValue * valueLength) / valueLength;
            }

            switch (currentSliderDragging) {
                case RangeSlider.DraggedSlider.start:

                    //Set new values
                    selection.start = normalXValue;
                    // Moving the start past the end pushes the end along; for example, {0.2, 0.5}
                    // with the start dragged to 0.7 becomes {0.7, 0.7}.
                    selection.end = Math.Max(selection.end, normalXValue);
                    break;
                case RangeSlider.DraggedSlider.end:

                    //Set new values
                    selection.end = normalXValue;
                    // Likewise, moving the end before the start pulls the start back with it.
                    selection.start = Math.Min(selection.start, normalXValue);
                    break;
            }
            
            this.SetNeedsDisplayInRect(this.Bounds);

            var eventHandler = this.OnControlChanged;
            if (eventHandler != null) {
                // The event is raised on every update, including the first move from a click on
                // the bar.
                eventHandler(this, new EventArgs());
            }
        }

        nfloat NSMidX( CGRect aRect)
        {
            return aRect.X + aRect.Size.Width *0.5f;
        }

        NSColor colorByDesaturating(NSColor color, nfloat desaturationRatio)
        {
            // Only the saturation is scaled; hue, brightness and alpha are kept.
            return NSColor.FromHsba(color.HueComponent, color.SaturationComponent * desaturationRatio, color.BrightnessComponent, color.AlphaComponent);
        }
    }
    //-----------------------------------------------------------------
}
