/*
 * Two WinForms control subclasses: a double-buffered panel that repaints itself on resize, and a
 * spinner that wraps around its range and signals each wrap.
 */
namespace AstroCalcApp
{
    // ==================== PANNEAU DOUBLE BUFFER ====================
    public class PanneauDoubleBuffer : Panel
    {
        public PanneauDoubleBuffer() { DoubleBuffered = true; ResizeRedraw = true; }
    }

    public class RolloverNumericUpDown : NumericUpDown
    {
        public event EventHandler? Overflow, Underflow;
        public override void UpButton()
        {
            // Wraps by the range width Maximum−Minimum+1. For example, with a range of 0–59 and a
            // step of 1, 59 goes to 0 and raises Overflow so a caller can carry into a
            // neighbouring field.
            if (Value + Increment > Maximum) { Value = Value + Increment - (Maximum - Minimum + 1); Overflow?.Invoke(this, EventArgs.Empty); }
            else Value += Increment;
        }
        public override void DownButton()
        {
            if (Value - Increment < Minimum) { Value = Value - Increment + (Maximum - Minimum + 1); Underflow?.Invoke(this, EventArgs.Empty); }
            else Value -= Increment;
        }
    }
}
