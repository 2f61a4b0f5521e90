/*
 * Switches a control's non-public DoubleBuffered property on or off through reflection, because
 * callers outside the control cannot reach it.
 */
using System.Windows.Forms;
using System.Reflection;

namespace SolsaRio
{
    public static class ControlExtensions
    {
        public static void DoubleBuffered(this Control control, bool enable)
        {
            var doubleBufferPropertyInfo = control.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            doubleBufferPropertyInfo.SetValue(control, enable, null);
        }
    }
}
