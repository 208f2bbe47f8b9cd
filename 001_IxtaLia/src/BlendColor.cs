/*
 * Keeps one target colour for each of six control states plus a current colour, and moves the
 * current colour toward the target of the given state each frame. Initialize must run first;
 * before that, Blend does nothing.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
    public struct BlendColor
    {
        public ColorValue[] States;
        public ColorValue Current;

        public void Initialize(ColorValue defaultColor, ColorValue disabledColor, ColorValue hiddenColor)
        {
            this.States = new ColorValue[6];
            for (int i = 0; i < this.States.Length; ++i)
            {
                this.States[i] = defaultColor;
            }

            this.States[(int)ControlState.Disabled] = disabledColor;
            this.States[(int)ControlState.Hidden] = hiddenColor;
            // Current starts at the hidden colour, so a control that becomes visible fades in from
            // it instead of appearing at full colour.
            this.Current = hiddenColor;
        }

        public void Initialize(ColorValue defaultColor)
        {
            this.Initialize(defaultColor, new ColorValue(0.5f, 0.5f, 0.5f, 0.75f), new ColorValue());
        }

        public void Blend(ControlState oState, double dElapsedTime, float rate)
        {
            // A default struct has no States array, so an uninitialized BlendColor keeps its
            // current colour here instead of throwing.
            if (this.States == null || this.States.Length == 0)
                return;

            ColorValue destColor = this.States[(int)oState];
            // The step factor is 1 - rate^(30·dt), so the approach does not depend on frame rate.
            // At rate 0.7 and dt = 1/30 s, the colour moves 30% of the way. A rate of 0 jumps
            // straight to the target, and dt = 0 leaves Current unchanged.
            this.Current = ColorOperator.Lerp(this.Current, destColor, 1.0f - (float)Math.Pow(rate, 30.0 * dElapsedTime));
        }

        public void Blend(ControlState oState, double dElapsedTime)
        {
            this.Blend(oState, dElapsedTime, 0.7f);
        }
    }
}
