/*
 * Holds an event type code plus an untyped array of accompanying values.
 */
using System;

namespace IxtaLia
{
    public class BufferedInputEvent
    {
        public BufferedInputEventTypes nEvent;
        public Object[] oVariables;
    }

}
